/*
 * Lists counter types; Unknown is first and so is the default value.
 */
namespace TaldaVo.Squid
{
	public enum SquidCounterType
	{
		Unknown, Absolute, Relative
	}
}
