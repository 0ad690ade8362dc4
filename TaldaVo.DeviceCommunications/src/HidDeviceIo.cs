using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace TaldaVo.DeviceCommunications
{
    /// <summary>
    /// Opening, reading and writing of the device through the Windows file and HID calls. Reads
    /// and writes are overlapped: the read thread waits on the read event or the stop event.
    /// </summary>
    public partial class HidDevice
    {
        private static readonly IntPtr InvalidHandle = new IntPtr(-1);
        private static int DEFAULT_WRITE_TIMEOUT = 1000;

        private readonly object m_writeLockObject = new object();

        /// <summary>
        /// Opens the device, reads its report lengths and starts the read thread. On failure the
        /// device stays disconnected, and LastErrorCode and LastErrorMessage tell why.
        /// </summary>
        public bool Connect()
        {
            if (IsConnected)
            {
                Disconnect();
            }

            try
            {
                ClearWindowsError();

                const uint share = FILE_SHARE_READ | FILE_SHARE_WRITE;
                m_deviceHandle = CreateFile(m_devicePath, 0, share, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                if (m_deviceHandle == InvalidHandle || !ReadCapabilities(m_deviceHandle))
                {
                    GetLastWindowsError();
                    CloseHandles();
                    return false;
                }

                m_writeHandle = CreateFile(m_devicePath, GENERIC_WRITE, share, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                m_readHandle = CreateFile(m_devicePath, GENERIC_READ, share, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                m_readEvent = CreateManualResetEvent();
                m_writeEvent = CreateManualResetEvent();
                m_stopReadingEvent = CreateManualResetEvent();

                if (m_writeHandle == InvalidHandle || m_readHandle == InvalidHandle || m_readEvent == InvalidHandle
                    || m_writeEvent == InvalidHandle || m_stopReadingEvent == InvalidHandle)
                {
                    GetLastWindowsError();
                    CloseHandles();
                    return false;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return NoHidSupport(ex);
            }

            StartReadThread();
            return true;
        }

        /// <summary>
        /// Writes one output report. The report ID 0 goes first, then the data, padded or cut to
        /// the output report length.
        /// </summary>
        public unsafe bool WriteDeviceReport(byte[] data)
        {
            if (!IsConnected)
            {
                m_lastErrorCode = ERROR_INVALID_HANDLE;
                m_lastErrorMessage = "The HID device is not connected.";
                return false;
            }

            byte[] report = new byte[m_outputReportByteLength];
            Array.Copy(data, 0, report, 1, Math.Min(data.Length, report.Length - 1));

            lock (m_writeLockObject)
            {
                NativeOverlapped overlapped = new NativeOverlapped();
                overlapped.EventHandle = m_writeEvent;
                uint written;

                fixed (byte* buffer = report)
                {
                    ClearWindowsError();
                    if (!WriteFile(m_writeHandle, buffer, (uint)report.Length, out written, &overlapped))
                    {
                        if (HidDevice.GetLastError() != ERROR_IO_PENDING)
                        {
                            GetLastWindowsError();
                            return false;
                        }

                        if (WaitForSingleObject(m_writeEvent, (uint)DEFAULT_WRITE_TIMEOUT) != WAIT_OBJECT_0)
                        {
                            CancelIo(m_writeHandle);
                        }

                        // Waiting here keeps the buffer pinned until the system is done with it.
                        if (!GetOverlappedResult(m_writeHandle, &overlapped, out written, true))
                        {
                            GetLastWindowsError();
                            return false;
                        }
                    }
                }

                return written == report.Length;
            }
        }

        /// <summary>
        /// The read thread's body: one overlapped read at a time, until StopReadThread clears the
        /// flag and signals the stop event, or a read fails.
        /// </summary>
        private unsafe void ReadReports()
        {
            byte[] report = new byte[m_inputReportByteLength];
            IntPtr[] events = new IntPtr[] { m_readEvent, m_stopReadingEvent };

            while (KeepReading())
            {
                NativeOverlapped overlapped = new NativeOverlapped();
                overlapped.EventHandle = m_readEvent;
                uint read = 0;

                fixed (byte* buffer = report)
                {
                    ClearWindowsError();
                    if (!ReadFile(m_readHandle, buffer, (uint)report.Length, out read, &overlapped))
                    {
                        if (HidDevice.GetLastError() != ERROR_IO_PENDING)
                        {
                            ReportReadError();
                            return;
                        }

                        uint waitResult = WaitForMultipleObjects((uint)events.Length, events, false, (uint)DEFAULT_READ_TIMEOUT);
                        if (waitResult != WAIT_OBJECT_0)
                        {
                            CancelIo(m_readHandle);
                        }

                        // Waiting here keeps the buffer pinned until the read has ended or been
                        // cancelled.
                        bool completed = GetOverlappedResult(m_readHandle, &overlapped, out read, true);
                        if (waitResult == WAIT_TIMEOUT || waitResult == WAIT_OBJECT_0 + 1)
                        {
                            // A read that finished while it was being cancelled still counts.
                            if (!completed || read == 0)
                            {
                                continue;
                            }
                        }
                        else if (waitResult != WAIT_OBJECT_0 || !completed)
                        {
                            ReportReadError();
                            return;
                        }
                    }

                    if (read > 0)
                    {
                        ProcessReport(buffer, read);
                    }
                }
            }
        }

        private bool KeepReading()
        {
            lock (m_lockObject)
            {
                return m_keepReading;
            }
        }

        private void ReportReadError()
        {
            GetLastWindowsError();
            OnReadErrorOccurred((int)m_lastErrorCode, m_lastErrorMessage);
        }

        /// <summary>
        /// Reads the input and output report lengths from the device's capabilities.
        /// </summary>
        private bool ReadCapabilities(IntPtr handle)
        {
            IntPtr preparsedData;
            if (!HidD_GetPreparsedData(handle, out preparsedData))
            {
                return false;
            }

            try
            {
                HidpCaps caps;
                if (HidP_GetCaps(preparsedData, out caps) != HIDP_STATUS_SUCCESS)
                {
                    return false;
                }

                m_inputReportByteLength = caps.InputReportByteLength;
                m_outputReportByteLength = caps.OutputReportByteLength;
                return true;
            }
            finally
            {
                HidD_FreePreparsedData(preparsedData);
            }
        }

        private static IntPtr CreateManualResetEvent()
        {
            IntPtr handle = CreateEvent(IntPtr.Zero, true, false, null);
            return handle == IntPtr.Zero ? InvalidHandle : handle;
        }

        /// <summary>
        /// The Windows HID calls are missing on this system, so no device can be opened.
        /// </summary>
        private bool NoHidSupport(Exception ex)
        {
            m_lastErrorCode = ERROR_NOT_SUPPORTED;
            m_lastErrorMessage = ex.Message;
            CreateLogEntry(TaldaVo.Common.ErrorSeverity.Warning, "Connect", "HID access is not available: " + ex.Message, ex.Message);
            return false;
        }

        #region Windows calls

        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const uint FILE_SHARE_READ = 0x00000001;
        internal const uint FILE_SHARE_WRITE = 0x00000002;
        internal const uint OPEN_EXISTING = 3;
        internal const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint ERROR_INVALID_HANDLE = 6;
        private const uint ERROR_NOT_SUPPORTED = 50;
        private const uint ERROR_IO_PENDING = 997;
        private const uint WAIT_OBJECT_0 = 0;
        private const uint WAIT_TIMEOUT = 0x102;
        private const int HIDP_STATUS_SUCCESS = 0x00110000;

        [StructLayout(LayoutKind.Sequential)]
        private struct HidpCaps
        {
            public ushort Usage;
            public ushort UsagePage;
            public ushort InputReportByteLength;
            public ushort OutputReportByteLength;
            public ushort FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public ushort[] Reserved;
            public ushort NumberLinkCollectionNodes;
            public ushort NumberInputButtonCaps;
            public ushort NumberInputValueCaps;
            public ushort NumberInputDataIndices;
            public ushort NumberOutputButtonCaps;
            public ushort NumberOutputValueCaps;
            public ushort NumberOutputDataIndices;
            public ushort NumberFeatureButtonCaps;
            public ushort NumberFeatureValueCaps;
            public ushort NumberFeatureDataIndices;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
            uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetEvent(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static unsafe extern bool ReadFile(IntPtr file, byte* buffer, uint numberOfBytesToRead, out uint numberOfBytesRead, NativeOverlapped* overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static unsafe extern bool WriteFile(IntPtr file, byte* buffer, uint numberOfBytesToWrite, out uint numberOfBytesWritten, NativeOverlapped* overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static unsafe extern bool GetOverlappedResult(IntPtr file, NativeOverlapped* overlapped, out uint numberOfBytesTransferred, bool wait);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CancelIo(IntPtr file);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForMultipleObjects(uint count, IntPtr[] handles, bool waitAll, uint milliseconds);

        [DllImport("kernel32.dll")]
        private static extern void SetLastError(uint errorCode);

        /// <summary>
        /// The error code that the last Windows call of this thread left.
        /// </summary>
        private static uint GetLastError()
        {
            return (uint)Marshal.GetLastWin32Error();
        }

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool HidD_FlushQueue(IntPtr hidDeviceObject);

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool HidD_GetPreparsedData(IntPtr hidDeviceObject, out IntPtr preparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool HidD_FreePreparsedData(IntPtr preparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern int HidP_GetCaps(IntPtr preparsedData, out HidpCaps capabilities);

        #endregion Windows calls
    }
}
