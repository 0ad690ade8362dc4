#define DEBUG
using System;
using System.IO.Ports;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;


namespace TaldaVo.DeviceCommunications
{
    public partial class HidDevice : TaldaVo.Common.LoggingClassBase, IDisposable
    {
        /// <summary>
        /// This counts started read threads and is only used in thread names. Disconnect does not
        /// reset it, so the number keeps rising across reconnects.
        /// </summary>
        int m_ConnectionCount;
        #region Member Data

        IntPtr m_deviceHandle;
        IntPtr m_writeHandle;
        IntPtr m_readHandle;

        IntPtr m_readEvent;
        IntPtr m_stopReadingEvent;
        IntPtr m_writeEvent;

        int m_inputReportByteLength;
        int m_outputReportByteLength;

        string m_devicePath;
        ushort m_productId;
        ushort m_vendorId;
        string m_deviceSerialNumber;

        bool m_isDisposed;
        uint m_lastErrorCode;
        string m_lastErrorMessage;

        bool m_keepReading;
        Thread m_readThread;
        object m_lockObject;

        #endregion Member Data

        #region Constructors & Destructor

        private void Initialize(string devicePath, ushort productId, ushort vendorId, string serial)
        {
            m_ConnectionCount = 0;
            m_deviceHandle = InvalidHandle;
            m_writeHandle = InvalidHandle;
            m_readHandle = InvalidHandle;

            m_readEvent = InvalidHandle;
            m_stopReadingEvent = InvalidHandle;
            m_writeEvent = InvalidHandle;

            m_inputReportByteLength = 0;
            m_outputReportByteLength = 0;

            m_devicePath = devicePath;
            m_productId = productId;
            m_vendorId = vendorId;
            m_deviceSerialNumber = serial;

            m_isDisposed = false;
            m_lastErrorCode = 0;
            m_lastErrorMessage = string.Empty;

            m_keepReading = false;
            m_readThread = null;
            m_lockObject = new object();
        }

        #endregion Constructors & Destructor

        #region Private & Protected Methods

        /// <summary>
        /// Each handle is closed at most once and then set back to InvalidHandle. A second call,
        /// such as Disconnect followed by Dispose, closes nothing.
        /// </summary>
        private void CloseHandles()
        {
            if (m_deviceHandle != InvalidHandle)
            {
                HidDevice.CloseHandle(m_deviceHandle);
                m_deviceHandle = InvalidHandle;
            }

            if (m_writeHandle != InvalidHandle)
            {
                HidDevice.CloseHandle(m_writeHandle);
                m_writeHandle = InvalidHandle;
            }

            if (m_readHandle != InvalidHandle)
            {
                HidDevice.CloseHandle(m_readHandle);
                m_readHandle = InvalidHandle;
            }

            if (m_readEvent != InvalidHandle)
            {
                HidDevice.CloseHandle(m_readEvent);
                m_readEvent = InvalidHandle;
            }

            if (m_writeEvent != InvalidHandle)
            {
                HidDevice.CloseHandle(m_writeEvent);
                m_writeEvent = InvalidHandle;
            }

            if (m_stopReadingEvent != InvalidHandle)
            {
                HidDevice.CloseHandle(m_stopReadingEvent);
                m_stopReadingEvent = InvalidHandle;
            }
        }

        /// <summary>
        /// The flag makes this run only once. Repeated Dispose calls do not disconnect again.
        /// </summary>
        private void DisposeInternal(bool disposing)
        {
            if (!m_isDisposed)
            {
                Disconnect();
                m_isDisposed = true;
            }
        }

        /// <summary>
        /// GetLastError must be read right after the failing call, before any other API call
        /// overwrites it. Win32Exception turns the code into the system's message text.
        /// </summary>
        private void GetLastWindowsError()
        {
            uint err = HidDevice.GetLastError();
            m_lastErrorCode = err;

            Win32Exception ex = new Win32Exception((int)err);
            m_lastErrorMessage = ex.Message;
        }

        private void CheckWindowsError()
        {
            GetLastWindowsError();
        }

        /// <summary>
        /// Only the code is updated here, so LastErrorMessage may still describe an earlier error.
        /// </summary>
        private void GetWindowsError()
        {
            m_lastErrorCode = HidDevice.GetLastError();
        }

        /// <summary>
        /// This clears both the stored code and the thread's Win32 last-error value, so a later
        /// check does not report an old failure.
        /// </summary>
        private void ClearWindowsError()
        {
            m_lastErrorCode = 0;
            HidDevice.SetLastError(0);
        }

        private void OnInputReportAvailable(byte[] report)
        {
            raise_InputReportAvailable(this, new ReportAvailableEventArgs(report));
        }

        private void OnReadErrorOccurred(int errorCode, string message)
        {
            raise_ReadErrorOccurred(this, new HidReadErrorEventArgs(errorCode, message));
        }

        private void StartReadThread()
        {
            m_keepReading = true;
            m_readThread = new Thread(this.ReadReports);
            // The name takes the count before it is incremented. The first read thread is
            // "HidRead: 0, <path>" and the next one after a reconnect is "HidRead: 1, <path>".
            m_readThread.Name = string.Format("HidRead: {0}, {1}", m_ConnectionCount, m_devicePath);
            m_ConnectionCount++;
            m_readThread.Start();            
        }

        private void StopReadThread()
        {
            // This does nothing when no thread was started or it has already ended.
            if (m_readThread != null && m_readThread.IsAlive == true)
            {
                // The flag is written under m_lockObject, so the read loop has to check it under
                // the same lock.
                lock (m_lockObject)
                {
                    m_keepReading = false;
                }

                // Clearing the flag alone would not wake a thread that is blocked waiting on the
                // read event. Signalling this event releases it so it can see the flag and exit.
                HidDevice.SetEvent(m_stopReadingEvent);
                // Join waits for the read thread to finish before anything else runs. Disconnect
                // closes the handles straight after this, so the thread must not be able to touch
                // them by then.
                m_readThread.Join();
                m_readThread = null;
            }
        }

        /// <summary>
        /// The first byte of the buffer is the report ID and is dropped. For example, 65 bytes read
        /// gives a 64-byte array with data[0] taken from report[1]. This assumes at least the ID
        /// byte was read.
        /// </summary>
        private unsafe void ProcessReport(byte* report, uint numberOfBytesRead)
        {
            // The report should have a header of one byte which contains the
            // report ID. Bytes after that but before numberOfBytesRead are data.

            int reportDataLength = (int)numberOfBytesRead - 1;
            byte[] data = new byte[reportDataLength];

            for (int i = 0; i < reportDataLength; i++)
            {
                data[i] = report[i + 1];
            }

            OnInputReportAvailable(data);
        }

        #endregion Private & Protected Methods

        #region Constructors & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="HidDevice"/> class.
        /// </summary>
        /// <param name="devicePath">The device path.</param>
        /// <param name="productId">The product id.</param>
        /// <param name="vendorId">The vendor id.</param>
        /// <param name="serialNumber">The serial number.</param>
        public HidDevice(string devicePath, ushort productId, ushort vendorId, string serialNumber)
            : base(TaldaVo.Common.LoggingLibrary.LOG_HID, "HIDDevice")
        {
            Initialize(devicePath, productId, vendorId, serialNumber);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HidDevice"/> class.
        /// </summary>
        /// <param name="devicePath">The device path.</param>
        /// <param name="productId">The product id.</param>
        /// <param name="vendorId">The vendor id.</param>
        public HidDevice(string devicePath, ushort productId, ushort vendorId)
            :base(TaldaVo.Common.LoggingLibrary.LOG_HID, "HIDDevice")
        {
            Initialize(devicePath, productId, vendorId, string.Empty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HidDevice"/> class.
        /// </summary>
        /// <param name="devicePath">The device path.</param>
        public HidDevice(string devicePath)
            : base(TaldaVo.Common.LoggingLibrary.LOG_HID, "HIDDevice")
        {
            // With only a path, product and vendor IDs are set to InvalidShort and the serial is
            // empty.
            Initialize(devicePath, (ushort)TaldaVo.Common.GeneralUtilities.InvalidShort, (ushort)TaldaVo.Common.GeneralUtilities.InvalidShort, string.Empty);
        }

        #endregion Constructors & Destructor
        
        #region Public Methods

        /// <summary>
        /// Occurs when input report is available.
        /// </summary>
        public event EventHandler<ReportAvailableEventArgs> InputReportAvailable;

        /// <summary>
        /// Raises the <see cref="InputReportAvailable"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ReportAvailableEventArgs"/> instance containing the event data.</param>
        protected void raise_InputReportAvailable(object sender, ReportAvailableEventArgs e)
        {
            // The handler is copied to a local first. If the last subscriber leaves between the
            // null check and the call, the call still uses the copy rather than a null field.
            System.EventHandler<TaldaVo.DeviceCommunications.ReportAvailableEventArgs> handler = this.InputReportAvailable;
            if (handler != null)
                handler( sender, e );
        }

        /// <summary>
        /// Occurs when read error occurred.
        /// </summary>
        public event EventHandler<HidReadErrorEventArgs> ReadErrorOccurred;

        protected void raise_ReadErrorOccurred(object sender, HidReadErrorEventArgs e)
        {
            // This is copied to a local for the same reason as in raise_InputReportAvailable.
            System.EventHandler<TaldaVo.DeviceCommunications.HidReadErrorEventArgs> handler = this.ReadErrorOccurred;
            if (handler != null)
                handler( sender, e );
        }
        /// <summary>
        /// Gets a value indicating whether this device is connected.
        /// </summary>
        /// <value><c>true</c> if this device is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            // This checks only the device handle. The read and write handles are not looked at.
            get { return (m_deviceHandle != InvalidHandle); }
        }

        /// <summary>
        /// Gets the device path.
        /// </summary>
        /// <value>The device path.</value>
        public string DevicePath
        {
            get { return m_devicePath; }
        }

        /// <summary>
        /// Gets the device serial number.
        /// </summary>
        /// <value>The device serial number.</value>
        public string DeviceSerialNumber
        {
            get { return m_deviceSerialNumber; }
        }

        /// <summary>
        /// Gets the length of the input report.
        /// </summary>
        /// <value>The length of the input report.</value>
        public int InputReportByteLength
        {
            get { return m_inputReportByteLength; }
        }

        /// <summary>
        /// Gets the last error code.
        /// </summary>
        /// <value>The last error code.</value>
        public uint LastErrorCode
        {
            get { return m_lastErrorCode; }
        }

        /// <summary>
        /// Gets the last error message.
        /// </summary>
        /// <value>The last error message.</value>
        public string LastErrorMessage
        {
            get { return m_lastErrorMessage; }
        }

        /// <summary>
        /// Gets the length of the output report.
        /// </summary>
        /// <value>The length of the output report.</value>
        public int OutputReportByteLength
        {
            get { return m_outputReportByteLength; }
        }

        /// <summary>
        /// Disconnects this device.
        /// </summary>
        public void Disconnect()
        {
            // Order matters here. The read thread is stopped first, because closing the handles
            // while it is still waiting on them would pull them out from under it.
            StopReadThread();
            CloseHandles();
        }

        /// <summary>
        /// Flushes the queue.
        /// </summary>
        public void FlushQueue()
        {
            // When not connected this is a no-op.
            if (m_deviceHandle != InvalidHandle)
            {
                HidDevice.HidD_FlushQueue(m_deviceHandle);
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return m_devicePath;
        }

        #endregion Public Methods

        /// <summary>
        /// The finalizer path acts only if the device handle is still open. Because DEBUG is
        /// defined at the top of the file, the assert fires when a device was left undisposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeInternal(disposing);
                GC.SuppressFinalize(this);
            }
            else
            {
                // Release unmanaged resources. If disposing is false,
                // only the following code is executed.
                if (m_deviceHandle != InvalidHandle)
                {
                    Debug.Assert(false, "Failed to dispose of HID device");
                    DisposeInternal(disposing);
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private static int DEFAULT_READ_TIMEOUT = 1000;
    }
    /// <summary>
    /// Manages data packages between device and client applications.
    /// </summary>
    public partial class SecurityManager : IDisposable
    {
        #region Member Data
        private int mDeviceId;

        /// <summary>
        /// This lock is static, so ResetEncoding calls from every SecurityManager instance are
        /// serialized, not just calls on one device.
        /// </summary>
        private static object mGlobalLockObject = new object();

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Resets the encoding.
        /// </summary>
        public void ResetEncoding()
        {
            // An ID of 0 is treated as no device, and the call is refused before any lock is
            // taken.
            if (mDeviceId == 0)
            {
                throw new Exception("Argument data is invalid");
            }

            Monitor.Enter( mGlobalLockObject );
            // A false result is only turned into an exception after the lock has been released.
            bool result = ResetDeviceProtocal(mDeviceId);
            Monitor.Exit( mGlobalLockObject );

            if (result == false)
            {
                throw new Exception("Could not reset protocal");
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
