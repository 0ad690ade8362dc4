/*
 * Lists device states, with Unknown as the zero-valued default.
 */
namespace TaldaVo.Squid
{
	public enum SquidDeviceState
	{
		Unknown, On, Off
	}
}
