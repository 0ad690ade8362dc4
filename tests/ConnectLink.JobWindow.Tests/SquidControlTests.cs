using System;
using System.Collections.Generic;
using System.Text;
using TaldaVo.DeviceCommunications;
using TaldaVo.Squid;
using Xunit;

namespace ConnectLink.JobWindow.Tests
{
    public class SquidControlTests
    {
        /// <summary>A HID device whose input reports come from the test instead of a Squid.</summary>
        private class ReportingHid : HidDevice
        {
            public ReportingHid() : base("no-device", Squid.PRODUCT_ID, Squid.VENDOR_ID) { }

            /// <summary>A data packet: 0x02, handler name at 4, payload length at 8, payload from 11, checksum last.</summary>
            public void Send(string command, string payload)
            {
                var report = new byte[64];
                report[0] = 0x02;
                Encoding.ASCII.GetBytes(command).CopyTo(report, 4);
                BitConverter.GetBytes((short)payload.Length).CopyTo(report, 8);
                Encoding.ASCII.GetBytes(payload).CopyTo(report, 11);
                int sum = 0;
                for (int i = 0; i < 63; i++)
                {
                    sum += report[i];
                }
                report[63] = (byte)sum;
                raise_InputReportAvailable(this, new ReportAvailableEventArgs(report));
            }
        }

        /// <summary>HQLiveDetails captures on the Squid's keys: each key report comes out as KeyPressed with its key and press.</summary>
        [Fact]
        public void SquidKeysComeOutAsKeyPresses()
        {
            var hid = new ReportingHid();
            var keys = new List<KeypressEventArgs>();
            using (var squid = new Squid(hid))
            {
                // No device here: the connection fails, but the report handlers are attached.
                Assert.False(squid.Connect());
                squid.KeyPressed += (s, e) => keys.Add(e);
                hid.Send("KEY", "SCAMERA");
                hid.Send("KEY", "LUSERVIDEO");
            }

            Assert.Equal(2, keys.Count);
            Assert.Equal(SquidKeyCode.Camera, keys[0].KeyCode);
            Assert.Equal(KeyEventType.ShortPress, keys[0].KeyPressType);
            Assert.Equal(SquidKeyCode.UserVideo, keys[1].KeyCode);
            Assert.Equal(KeyEventType.LongPress, keys[1].KeyPressType);
        }
    }
}
