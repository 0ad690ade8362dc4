/*
 * Wraps a SetupAPI device information set for one device interface class, opened in the
 * constructor and destroyed by Dispose or the finalizer. Devices enumerates the class's interfaces
 * on first read, queries each interface's detail data twice (once for the size, once for the data)
 * to get its device path, and builds Device objects through the overridable CreateDevice. GetInfo
 * and the three GetProperty overloads read from the same information set, so they depend on it
 * still being open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace ConnectLink.Hardware
{
    public abstract class DeviceClass : IDisposable
    {
        #region Fields (4) 

            /// <summary>
            /// Handle returned by SetupDiGetClassDevs; zero means it was never opened or has
            /// already been destroyed, which Dispose checks before destroying it.
            /// </summary>
            private IntPtr mDeviceInfoSet = IntPtr.Zero;
        private Guid mClassGuid = Guid.Empty;
        /// <summary>
        /// Filled on the first read of Devices and never rebuilt, so devices attached later do not
        /// appear in this instance's list.
        /// </summary>
        private List<Device> mDevices = null;
        protected bool disposed = false;

        #endregion Fields 

        #region Constructors (2) 

            protected DeviceClass(Guid classGuid)
            : this(classGuid, IntPtr.Zero)
        {
        }

        /// <exception cref="Win32Exception">Thrown when a Win32 error occurs.</exception>
        protected DeviceClass(Guid classGuid, IntPtr hwndParent)
        {
            mClassGuid = classGuid;
            // DIGCF_DEVICEINTERFACE makes the GUID an interface class, and DIGCF_PRESENT limits
            // the set to devices currently attached.
            mDeviceInfoSet = Native.SetupDiGetClassDevs(ref mClassGuid,
                0, hwndParent, (int)(Native.DIGCF.DIGCF_DEVICEINTERFACE | Native.DIGCF.DIGCF_PRESENT));
            if (mDeviceInfoSet.ToInt64() == Native.INVALID_HANDLE_VALUE)
            {
                // The last error is read straight after the failing call, before any other native
                // call can overwrite it.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        #endregion Constructors 

        #region Destructors (1) 

        ~DeviceClass()
        {
            // Runs only when Dispose was not called, because Dispose suppresses finalization; the
            // native set is still destroyed here.
            Dispose(false);
        }

        #endregion Destructors 

        #region Properties (2) 

        public Guid ClassGuid
        {
            get
            {
                return mClassGuid;
            }
        }

        public List<Device> Devices
        {
            get
            {
                if (mDevices == null)
                {
                    mDevices = new List<Device>();
                    int i = 0;

                    // The index i walks the interfaces 0, 1, 2 and so on; ERROR_NO_MORE_ITEMS is
                    // the normal end of the list, and any other failure throws.
                    while (true)
                    {
                        Native.SP_DEVICE_INTERFACE_DATA deviceInterfaceData = new Native.SP_DEVICE_INTERFACE_DATA();
                        if (!Native.SetupDiEnumDeviceInterfaces(mDeviceInfoSet, null,
                            ref mClassGuid, i, deviceInterfaceData))
                        {
                            int error = Marshal.GetLastWin32Error();
                            if (error == Native.ERROR_NO_MORE_ITEMS)
                            {
                                break;
                            }
                            else
                            {
                                throw new Win32Exception(error);
                            }
                        }

                        // find out the buffer size for the SP_DEVICE_INTERFACE_DETAIL_DATA structure
                        Native.SP_DEVINFO_DATA deviceInfoData = new Native.SP_DEVINFO_DATA();
                        int size = 0;
                        // The first call passes no buffer and a size of zero, so it is expected to
                        // fail with ERROR_INSUFFICIENT_BUFFER while writing the needed byte count
                        // into size; any other error is real.
                        if (!Native.SetupDiGetDeviceInterfaceDetail(mDeviceInfoSet, deviceInterfaceData,
                            IntPtr.Zero, 0, ref size, deviceInfoData))
                        {
                            int error = Marshal.GetLastWin32Error();
                            if (error != Native.ERROR_INSUFFICIENT_BUFFER)
                            {
                                throw new Win32Exception(error);
                            }
                        }

                        // construct a buffer to hold the device interface details
                        IntPtr detailDataBuffer = Marshal.AllocHGlobal(size);
                        // cbSize must be the fixed size of the structure, not the allocated size,
                        // because the API uses it to check which layout the caller expects.
                        Marshal.StructureToPtr(new Native.SP_DEVICE_INTERFACE_DETAIL_DATA()
                        {
                            cbSize = Marshal.SizeOf(typeof(Native.SP_DEVICE_INTERFACE_DETAIL_DATA))
                        }, detailDataBuffer, false);

                        if (!Native.SetupDiGetDeviceInterfaceDetail(mDeviceInfoSet,
                            deviceInterfaceData, detailDataBuffer, size, ref size, deviceInfoData))
                        {
                            Marshal.FreeHGlobal(detailDataBuffer);
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }

                        // get the device path from the detail data buffer
                        IntPtr pDevicePath = new IntPtr(detailDataBuffer.ToInt64() + Marshal.SizeOf(typeof(int)));
                        // The path string starts right after the 4-byte cbSize field; a buffer at
                        // 0x1000 gives a path starting at 0x1004.
                        string devicePath = Marshal.PtrToStringAuto(pDevicePath);
                        // The path has already been copied into a managed string, so the native
                        // buffer can be freed here.
                        Marshal.FreeHGlobal(detailDataBuffer);

                        // CreateDevice is virtual, so a subclass can return its own Device type;
                        // the index passed is the interface's position in the enumeration.
                        Device device = CreateDevice(this, deviceInfoData, devicePath, i);
                        mDevices.Add(device);
                        i++;
                    }
                }

                return mDevices;
            }
        }

        #endregion Properties 

        #region Methods (7) 

        // Public Methods (1) 

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected Methods (1) 

        protected virtual void Dispose(bool disposing)
        {
            // Both Dispose and the finalizer reach this method, and zeroing the field keeps the
            // set from being destroyed twice.
            if (mDeviceInfoSet != IntPtr.Zero)
            {
                Native.SetupDiDestroyDeviceInfoList(mDeviceInfoSet);
                mDeviceInfoSet = IntPtr.Zero;
            }
            disposed = true;
        }

        // Internal Methods (5) 

            internal virtual Device CreateDevice(DeviceClass deviceClass, Native.SP_DEVINFO_DATA deviceInfoData, string path, int index)
        {
            return new Device(deviceClass, deviceInfoData, path, index);
        }

        internal Native.SP_DEVINFO_DATA GetInfo(int dnDevInst)
        {
            // find out the real device id
            StringBuilder buf = new StringBuilder(1024);
            // Turns the device instance number into its instance ID string, which
            // SetupDiOpenDeviceInfo needs; a failure code other than CR_SUCCESS is passed directly
            // to Win32Exception.
            int ret = Native.CM_Get_Device_ID(dnDevInst, buf, buf.Capacity, 0);
            if (ret != Native.CR_SUCCESS)
            {
                throw new Win32Exception(ret);
            }

            // open the key
            Native.SP_DEVINFO_DATA devInfo = new Native.SP_DEVINFO_DATA();
            // SetupAPI requires cbSize to be set before the call so it can check the structure
            // layout.
            devInfo.cbSize = Marshal.SizeOf(typeof(Native.SP_DEVINFO_DATA));
            // Opens the device identified by its instance ID within mDeviceInfoSet and fills
            // devInfo so that GetProperty can query it.
            if (!Native.SetupDiOpenDeviceInfo(mDeviceInfoSet, buf.ToString(), IntPtr.Zero, 0, devInfo))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return devInfo;
        }

        internal string GetProperty(Native.SP_DEVINFO_DATA devData, int property, string defaultValue)
        {
            if (devData == null)
            {
                throw new ArgumentNullException("devData");
            }

            // get the string
            int proptype = 0;
            int buflen;
            // A fixed 0x400-byte (1024) buffer; the value is read as a string from the start of
            // the buffer.
            int bufsize = 0x400;
            IntPtr buffer = Marshal.AllocHGlobal(bufsize);
            if (!Native.SetupDiGetDeviceRegistryProperty(mDeviceInfoSet, devData, property,
                out proptype, buffer, bufsize, out buflen))
            {
                Marshal.FreeHGlobal(buffer);
                int err = Marshal.GetLastWin32Error();
                // Only ERROR_INVALID_DATA falls back to defaultValue; every other failure becomes
                // a Win32Exception.
                if (err != Native.ERROR_INVALID_DATA)
                {
                    throw new Win32Exception(err);
                }
                else
                {
                    return defaultValue;
                }
            }
            // The string is copied out before the buffer is freed, so the returned value does not
            // point into released memory.
            string _value = Marshal.PtrToStringAuto(buffer);
            Marshal.FreeHGlobal(buffer);
            return _value;
        }

        internal int GetProperty(Native.SP_DEVINFO_DATA devData, int property, int defaultValue)
        {
            if (devData == null)
            {
                throw new ArgumentNullException("devData");
            }

            int proptype = 0;
            int buflen;
            // The buffer is exactly the 4 bytes of an int, and the value is read back with
            // PtrToStructure.
            int bufsize = Marshal.SizeOf(typeof(int));
            IntPtr buffer = Marshal.AllocHGlobal(bufsize);
            if (!Native.SetupDiGetDeviceRegistryProperty(mDeviceInfoSet, devData, property,
                out proptype, buffer, bufsize, out buflen))
            {
                Marshal.FreeHGlobal(buffer);
                int err = Marshal.GetLastWin32Error();
                if (err != Native.ERROR_INVALID_DATA)
                {
                    throw new Win32Exception(err);
                }
                else
                {
                    return defaultValue;
                }
            }
            int ret = (int)Marshal.PtrToStructure(buffer, typeof(int));
            Marshal.FreeHGlobal(buffer);
            return ret;
        }

        internal Guid GetProperty(Native.SP_DEVINFO_DATA devData, int property, Guid defaultValue)
        {
            if (devData == null)
            {
                throw new ArgumentNullException("devData");
            }

            int proptype = 0;
            int buflen;
            // The buffer is sized to a Guid (16 bytes), and the same fallback to defaultValue on
            // ERROR_INVALID_DATA applies.
            int bufsize = Marshal.SizeOf(typeof(Guid));
            IntPtr buffer = Marshal.AllocHGlobal(bufsize);
            if (!Native.SetupDiGetDeviceRegistryProperty(mDeviceInfoSet, devData, property,
                out proptype, buffer, bufsize, out buflen))
            {
                Marshal.FreeHGlobal(buffer);
                int err = Marshal.GetLastWin32Error();
                if (err != Native.ERROR_INVALID_DATA)
                {
                    throw new Win32Exception(err);
                }
                else
                {
                    return defaultValue;
                }
            }
            Guid ret = (Guid)Marshal.PtrToStructure(buffer, typeof(Guid));
            Marshal.FreeHGlobal(buffer);
            return ret;
        }

        #endregion Methods 
    }
}
