using System;
using System.Collections.Generic;
using System.Globalization;
using DirectShowLib;
using TaldaVo.ConnectLink.Common.Hardware;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    /// <summary>
    /// Media time conversions and position strings for the players and their elements, and the
    /// sound input devices. Media time is in 100 ns units, as TaldaVo.Media.MediaUtilities counts.
    /// </summary>
    public static class MediaUtilities
    {
        public static double ConvertMediaTimeToSeconds(long mediaTime)
        {
            return TaldaVo.Media.MediaUtilities.MediaTimeToSeconds(mediaTime);
        }

        public static double ConvertMediaTimeToMilliseconds(long mediaTime)
        {
            return TaldaVo.Media.MediaUtilities.MediaTimeToSeconds(mediaTime) * 1000;
        }

        /// <summary>
        /// A position for display: media time as hours, minutes, seconds and milliseconds
        /// ("00:01:05.250"), frames, fields, samples and bytes as their count.
        /// </summary>
        public static string GetMediaPositionString(long position, MediaPositionFormat format)
        {
            if (format == MediaPositionFormat.MediaTime)
            {
                return TimeSpan.FromTicks(position).ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
            }
            return position.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The sound input device with this DirectShow device path, or null when no path is given.
        /// </summary>
        public static AudioInputDevice GetDeviceFromPath(string devicePath)
        {
            if (String.IsNullOrEmpty(devicePath))
            {
                return null;
            }
            return new AudioInputDevice(devicePath);
        }

        /// <summary>
        /// The device paths of the sound input devices, in the system's order.
        /// </summary>
        public static List<string> GetAudioInputDevices()
        {
            List<string> devices = new List<string>();
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(FilterCategory.AudioInputDevice))
            {
                devices.Add(device.DevicePath);
            }
            return devices;
        }
    }
}
