using TaldaVo.ConnectLink.MediaPlayer;
using TaldaVo.ConnectLink.MediaPlayer.Players;
using Xunit;

namespace TaldaVoConnectLinkMediaPlayer.Tests
{
    // The players' own arithmetic and the sound recorder's device lookup; the graphs themselves
    // need DirectShow.
    public class MediaUtilitiesTests
    {
        [Fact]
        public void Positions_show_as_clock_time_or_counts_and_media_time_converts_to_seconds()
        {
            // Media time is in 100 ns units: 1 h 1 min 1.525 s.
            Assert.Equal("01:01:01.525", MediaUtilities.GetMediaPositionString(36615250000, MediaPositionFormat.MediaTime));
            Assert.Equal("00:00:00.000", MediaUtilities.GetMediaPositionString(0, MediaPositionFormat.MediaTime));
            Assert.Equal("1234", MediaUtilities.GetMediaPositionString(1234, MediaPositionFormat.Frame));

            // A frame of 29.97 fps video lasts 333667 units; the DVD clip wait is counted in ms.
            Assert.Equal(29.97, 1 / MediaUtilities.ConvertMediaTimeToSeconds(333667), 2);
            Assert.Equal(10000, MediaUtilities.ConvertMediaTimeToMilliseconds(100000000));
        }

        [Fact]
        public void The_recorder_gets_its_device_from_the_path_or_none_without_one()
        {
            string path = @"@device:cm:{33D9A762-90C8-11D0-BD43-00A0C911CE86}\Microphone (USB Audio)";
            var device = MediaUtilities.GetDeviceFromPath(path);

            Assert.Equal(path, device.DevicePath);
            Assert.Equal("Microphone (USB Audio)", device.Name);
            Assert.Null(MediaUtilities.GetDeviceFromPath(null));
            Assert.Null(MediaUtilities.GetDeviceFromPath(string.Empty));
        }
    }
}
