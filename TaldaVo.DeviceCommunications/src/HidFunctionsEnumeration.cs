using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TaldaVo.DeviceCommunications
{
    /// <summary>
    /// Lists the present HID device interfaces through SetupDi and keeps those whose attributes
    /// match the vendor and product IDs.
    /// </summary>
    public partial class HidFunctions
    {
        private static List<HidDevice> GetHidDevices(ushort vendorID, ushort productID)
        {
            List<HidDevice> devices = new List<HidDevice>();

            try
            {
                ClearWindowsError();

                Guid hidGuid;
                HidD_GetHidGuid(out hidGuid);

                IntPtr deviceInfoSet = SetupDiGetClassDevs(ref hidGuid, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
                if (deviceInfoSet == new IntPtr(-1))
                {
                    CheckWindowsError();
                    return devices;
                }

                try
                {
                    SpDeviceInterfaceData interfaceData = new SpDeviceInterfaceData();
                    interfaceData.cbSize = Marshal.SizeOf(typeof(SpDeviceInterfaceData));

                    for (uint index = 0; SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref hidGuid, index, ref interfaceData); index++)
                    {
                        string devicePath = GetDevicePath(deviceInfoSet, ref interfaceData);
                        if (devicePath != null)
                        {
                            HidDevice device = OpenIfMatching(devicePath, vendorID, productID);
                            if (device != null)
                            {
                                devices.Add(device);
                            }
                        }
                    }
                    GetWindowsError();
                }
                finally
                {
                    SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No Windows HID or SetupDi calls on this system, so there is no HID device to find.
            }

            return devices;
        }

        private static string GetDevicePath(IntPtr deviceInfoSet, ref SpDeviceInterfaceData interfaceData)
        {
            uint requiredSize;
            SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, out requiredSize, IntPtr.Zero);
            if (requiredSize == 0)
            {
                return null;
            }

            IntPtr detail = Marshal.AllocHGlobal((int)requiredSize);
            try
            {
                // cbSize is the size of the fixed part: a DWORD and one WCHAR, padded on 64-bit.
                Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 6);
                if (!SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, detail, requiredSize, out requiredSize, IntPtr.Zero))
                {
                    CheckWindowsError();
                    return null;
                }

                return Marshal.PtrToStringUni(new IntPtr(detail.ToInt64() + 4));
            }
            finally
            {
                Marshal.FreeHGlobal(detail);
            }
        }

        private static HidDevice OpenIfMatching(string devicePath, ushort vendorID, ushort productID)
        {
            IntPtr handle = HidDevice.CreateFile(devicePath, 0, HidDevice.FILE_SHARE_READ | HidDevice.FILE_SHARE_WRITE,
                IntPtr.Zero, HidDevice.OPEN_EXISTING, 0, IntPtr.Zero);
            if (handle == new IntPtr(-1))
            {
                return null;
            }

            try
            {
                HiddAttributes attributes = new HiddAttributes();
                attributes.Size = Marshal.SizeOf(typeof(HiddAttributes));
                if (!HidD_GetAttributes(handle, ref attributes) || attributes.VendorID != vendorID || attributes.ProductID != productID)
                {
                    return null;
                }

                byte[] serialBuffer = new byte[SERIAL_BUFFER_SIZE];
                string serialNumber = string.Empty;
                if (HidD_GetSerialNumberString(handle, serialBuffer, serialBuffer.Length))
                {
                    serialNumber = System.Text.Encoding.Unicode.GetString(serialBuffer).TrimEnd('\0');
                }

                return new HidDevice(devicePath, productID, vendorID, serialNumber);
            }
            finally
            {
                HidDevice.CloseHandle(handle);
            }
        }

        #region Windows calls

        private const uint DIGCF_PRESENT = 0x02;
        private const uint DIGCF_DEVICEINTERFACE = 0x10;
        private const int SERIAL_BUFFER_SIZE = 254;

        [StructLayout(LayoutKind.Sequential)]
        private struct SpDeviceInterfaceData
        {
            public int cbSize;
            public Guid InterfaceClassGuid;
            public int Flags;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HiddAttributes
        {
            public int Size;
            public ushort VendorID;
            public ushort ProductID;
            public ushort VersionNumber;
        }

        [DllImport("hid.dll")]
        private static extern void HidD_GetHidGuid(out Guid hidGuid);

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool HidD_GetAttributes(IntPtr hidDeviceObject, ref HiddAttributes attributes);

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool HidD_GetSerialNumberString(IntPtr hidDeviceObject, byte[] buffer, int bufferLength);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr parent, uint flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid,
            uint memberIndex, ref SpDeviceInterfaceData deviceInterfaceData);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SpDeviceInterfaceData deviceInterfaceData,
            IntPtr deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, out uint requiredSize, IntPtr deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        #endregion Windows calls
    }
}
