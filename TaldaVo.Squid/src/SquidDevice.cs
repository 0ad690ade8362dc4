/*
 * Lists devices; since there is no Unknown member, an unset value means Camera.
 */
namespace TaldaVo.Squid
{
	public enum SquidDevice
	{
		Camera, Microphone, Sonde, RecordLed
	}
}
