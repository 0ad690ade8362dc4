/*
 * Lists communication modes, with Unknown as the zero-valued default.
 */
namespace TaldaVo.Squid
{
	public enum SquidCommMode
	{
		Unknown, Slave, Master
	}
}
