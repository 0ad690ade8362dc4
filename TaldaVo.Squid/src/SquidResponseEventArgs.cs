/*
 * Event data for one response: the constructor fixes ResponseType, while every other property can
 * be set freely and keeps its default (zero, null or first enum member) until assigned.
 */
using System;

namespace TaldaVo.Squid
{
	public class SquidResponseEventArgs : EventArgs
	{
		public SquidResponseEventArgs(SquidResponseType responseType)
		{
			ResponseType = responseType;
		}

		public int BatteryLevel { get; set; }

		public short BrightnessLevel { get; set; }

		public int CountInCm { get; set; }

		public SquidCounterType CounterType { get; set; }

	    public SquidDevice Device { get; set; }

		public SquidDeviceState DeviceState { get; set; }

		public string FirmwareVersion { get; set; }

		public SquidInfo Info { get; set; }

		public string NmeaString { get; set; }

		public PowerSource PowerSource { get; set; }

		public SquidResponseType ResponseType { get; private set; }

		/// <summary>
		/// Defaults to NoResponse, the first SquidStatusType member, if never set.
		/// </summary>
		public SquidStatusType Status { get; set; }

		public SquidCommMode CommMode { get; set; }
    }
}
