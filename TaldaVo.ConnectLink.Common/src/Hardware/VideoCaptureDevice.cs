/*
 * Wraps a video capture device's Windows path and checks whether that path names the camera whose
 * vendor and product IDs equal the Squid constants. The constructor and the static check both run
 * parseDeviceInfo, which reads the four hex digits after "Vid_" and "Pid_" in the path; the
 * constructor discards those IDs and keeps only the path, which ToString returns.
 */
using System;
using System.Globalization;

namespace TaldaVo.ConnectLink.Common.Hardware
{
	public class VideoCaptureDevice
    {
        public const UInt16 CONEXANT_VIDEO_PRODUCT_ID = 0x5A3C; // 23100
        public const UInt16 CONEXANT_VIDEO_VENDOR_ID = 0x0572; // 1394

        public VideoCaptureDevice(String windowsDevicePath)
        {
            UInt16 vendorId, productId;

            parseDeviceInfo(windowsDevicePath, out vendorId, out productId);
            DevicePath = windowsDevicePath;
        }

        public String DevicePath { get; private set; }

        public String Name { get; set; }

        public String ManufacturersName { get; set; }

        public override string ToString()
        {
            return DevicePath;
        }

        public static Boolean IsRigidVideoDevice(String windowsDevicePath)
        {
            UInt16 vendorId, productId;

            parseDeviceInfo(windowsDevicePath, out vendorId, out productId);

            if (vendorId == TaldaVo.Squid.Squid.VENDOR_ID && productId == TaldaVo.Squid.Squid.CAMERA_PRODUCT_ID)
            {
                return true;
            }
            return false;
        }

        private static void parseDeviceInfo(String windowsDeviceName, out UInt16 vendorId, out UInt16 productId)
        {
            vendorId = 0;
            productId = 0;
			
            try
            {
                Int32 pos;
                String hexText;
				
                // Each tag is parsed in its own try, so a bad vendor field does not stop the
                // product ID being read; a path containing "VID_0572&PID_5A3C" matches
                // case-insensitively and yields 0x0572 and 0x5A3C.
                try
                {
                    pos = windowsDeviceName.IndexOf("Vid_", StringComparison.OrdinalIgnoreCase);
                    if (pos >= 0)
                    {
                        // Substring throws if fewer than four characters follow the tag, and Parse
                        // throws on non-hex text; either way the catch leaves the ID at 0.
                        hexText = windowsDeviceName.Substring(pos + 4, 4);
                        vendorId = UInt16.Parse(hexText, NumberStyles.HexNumber);
                    }
                }
				catch (Exception) {}
				
                try
                {
                    pos = windowsDeviceName.IndexOf("Pid_", StringComparison.OrdinalIgnoreCase);
                    if (pos >= 0)
                    {
                        hexText = windowsDeviceName.Substring(pos + 4, 4);
                        productId = UInt16.Parse(hexText, NumberStyles.HexNumber);
                    }
                }
                catch (Exception) {}
            }
            catch (Exception)
            {
            }
        }
    }
};
