/*
 * Lists the kinds of key event; Unknown, being first, is the default value.
 */
namespace TaldaVo.Squid
{
	public enum KeyEventType
	{
		Unknown, LongPress, ShortPress
	}
}
