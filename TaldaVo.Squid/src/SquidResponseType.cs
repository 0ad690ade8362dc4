/*
 * Lists response kinds; Battery is first, so it is the default.
 */
namespace TaldaVo.Squid
{
	public enum SquidResponseType
	{
		Battery, CommandResponse, Count, CounterType, CommMode, DeviceState, FirmwareVersion, GPS, LedBrightness, Info, PowerSource, Status
	}
}
