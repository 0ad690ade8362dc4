using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TaldaVo.DeviceCommunications;
using Xunit;

namespace TaldaVo.Squid.Tests
{
    public class SquidTests
    {
        /// <summary>A HID device whose input reports come from the test instead of a Squid.</summary>
        private class ReportingHid : HidDevice
        {
            public ReportingHid() : base("no-device", Squid.PRODUCT_ID, Squid.VENDOR_ID) { }

            public void Receive(byte[] report)
            {
                raise_InputReportAvailable(this, new ReportAvailableEventArgs(report));
            }
        }

        private static byte[] Report(string text, byte[] data, int corruptChecksumBy)
        {
            byte[] report = new byte[64];
            Encoding.ASCII.GetBytes(text).CopyTo(report, 0);
            if (data != null)
            {
                report[0] = 0x02;
                BitConverter.GetBytes((short)data.Length).CopyTo(report, 8);
                data.CopyTo(report, 11);
            }
            int sum = corruptChecksumBy;
            for (int i = 0; i < 63; i++)
            {
                sum += report[i];
            }
            report[63] = (byte)sum;
            return report;
        }

        private static int AskBattery(Action<ReportingHid> device)
        {
            var hid = new ReportingHid();
            using (var squid = new Squid(hid))
            {
                // No device here: the connection fails, but the report handlers are attached.
                Assert.False(squid.Connect());
                Task<int> level = Task.Run(() => squid.GetBatteryLevel());
                // The device answers until the command has had its reply; answers that come before
                // the command is sent are dropped as unknown.
                while (!level.Wait(100))
                {
                    device(hid);
                }
                return level.Result;
            }
        }

        [Fact]
        public void GetBatteryLevelReadsTheDataReportThatFollowsTheEcho()
        {
            int level = AskBattery(hid =>
            {
                hid.Receive(Report("1,SUCCEED,", null, 0));
                hid.Receive(Report("\0\01\0BAT", new byte[] { 75, 0 }, 0));
            });

            Assert.Equal(75, level);
        }

        [Fact]
        public void GetBatteryLevelReadsADataReportHandledRightAfterItsEcho()
        {
            var hid = new ReportingHid();
            using (var squid = new Squid(hid))
            {
                Assert.False(squid.Connect());
                var pending = (ICollection)typeof(Squid).GetField("m_commandEvents", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(squid);
                for (int id = 1; id <= 3; id++)
                {
                    Task<int> level = Task.Run(() => squid.GetBatteryLevel());
                    while (pending.Count == 0)
                    {
                        Thread.Sleep(0);
                    }
                    // The device answers once: the echo and the data report back to back.
                    hid.Receive(Report(id + ",SUCCEED,", null, 0));
                    hid.Receive(Report("\0\0" + id + "\0BAT", new byte[] { 75, 0 }, 0));

                    Assert.Equal(75, level.Result);
                }
            }
        }

        [Fact]
        public void ReportsWithABadChecksumAreIgnored()
        {
            int level = AskBattery(hid =>
            {
                hid.Receive(Report("1,SUCCEED,", null, 1));
                hid.Receive(Report("\0\01\0BAT", new byte[] { 75, 0 }, 1));
            });

            Assert.Equal(0, level);
        }

        private static Task Ask(Action<Squid> command, Action<ReportingHid> device)
        {
            var hid = new ReportingHid();
            using (var squid = new Squid(hid))
            {
                Assert.False(squid.Connect());
                Task asked = Task.Run(() => command(squid));
                while (!((IAsyncResult)asked).AsyncWaitHandle.WaitOne(100))
                {
                    device(hid);
                }
                return asked;
            }
        }

        [Fact]
        public void ASetCommandTheDeviceRejectsThrows()
        {
            Task zero = Ask(squid => squid.SetCounterZero(), hid => hid.Receive(Report("1,FAILED,", null, 0)));

            Assert.True(zero.IsFaulted);
            Assert.IsType<SquidCommandFailedException>(zero.Exception.InnerException);
        }

        [Fact]
        public void GetReelInfoReadsTheCableLength()
        {
            SquidInfo info = new SquidInfo();
            Task asked = Ask(squid => info = squid.GetReelInfo(), hid =>
            {
                hid.Receive(Report("1,SUCCEED,", null, 0));
                hid.Receive(Report("\0\01\0REE", new byte[] { 0x10, 0x27, 0x00, 0x02 }, 0));
            });

            Assert.False(asked.IsFaulted);
            Assert.Equal(10000, info.CableLength);
            Assert.Equal(2, info.ReelType);
        }

        [Fact]
        public void FindHidDevicesFindsNoSquidOnThisMachine()
        {
            Assert.Empty(HidFunctions.FindHidDevices(Squid.VENDOR_ID, Squid.PRODUCT_ID));
        }
    }
}
