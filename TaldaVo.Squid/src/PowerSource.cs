/*
 * Lists power sources; an unset value defaults to Unknown, the first member.
 */
namespace TaldaVo.Squid
{
	public enum PowerSource
	{
		Unknown, Ac, Battery
	}
}
