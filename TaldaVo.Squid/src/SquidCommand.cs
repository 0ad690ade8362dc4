/*
 * Names the commands that can be issued; an unset value equals CameraOff, the first member.
 */
namespace TaldaVo.Squid
{
	public enum SquidCommand
	{
		CameraOff, CameraOn, CommModeMaster, CommModeSlave, CounterTypeAbsolute, CounterTypeRelative, MicrophoneOn, MicrophoneOff, SetLedBrightness, SondeOff, SondeOn, RecordLedOff, RecordLedOn, StartContinuousCount, StartFixedCount, StopCount, StopGPS, StreamGPS, ZeroCount
	}
}
