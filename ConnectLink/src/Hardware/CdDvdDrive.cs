using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using TaldaVo.Win32;

namespace ConnectLink.Hardware
{
    /// <summary>
    /// Provides properties and methods for working with a CD/DVD drive.
    /// </summary>
    public class CdDvdDrive:IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
       
        /// <summary>
        /// DiscName when a disc is present but its volume cannot be read. It is public so callers
        /// can compare against it.
        /// </summary>
        public const string BLANK_DISC = "Blank disc";
        /// <summary>
        /// DiscName whenever no disc is loaded. It is also the initial value.
        /// </summary>
        private const string NO_DISC   = "No disc loaded";

        /// <summary>
        /// Constructs a new CdDvdDrive                          
        /// </summary>
        public CdDvdDrive():this(string.Empty)
        {
        }

        /// <summary>
        /// Constructs a new CdDvdDrive
        /// </summary>
        /// <param name="rootDirectory">The root directory associated with the drive</param>
        public CdDvdDrive(string rootDirectory)
        {
            // A null root is treated as empty, which makes DriveName empty as well.
            m_rootDirectory = rootDirectory ?? string.Empty;
            DiscName = NO_DISC;
        }

        /// <summary>
        /// Raised when a CD/DVD disc has been inserted into the drive.
        /// </summary>
        public event EventHandler<EventArgs> DiscInserted;
        /// <summary>
        /// Raised when a CD/DVD disc has been removed from the drive.
        /// </summary>
        public event EventHandler<EventArgs> DiscRemoved;

        /// <summary>
        /// Gets a value indicating if a disc is loaded in the drive.
        /// </summary>
        public bool DiscIsLoaded
        {
            get
            {
                return m_discIsLoaded;
            }
            private set
            {
                // PropertyChanged fires only on an actual change, so repeated polls with the same
                // result stay silent.
                if (value != m_discIsLoaded)
                {
                    m_discIsLoaded = value;
                    OnPropertyChanged("DiscIsLoaded");
                }
            }
        }

        /// <summary>
        /// Gets the name of the disc in the drive represented by this instance
        /// </summary>
        public string DiscName
        {
            get
            {
                return m_discName;
            }
            private set
            {
                if (value != m_discName)
                {
                    m_discName = value;
                    OnPropertyChanged("DiscName");
                }
            }
        }

        /// <summary>
        /// Gets the drive name for the drive represented by this instance
        /// </summary>
        public string DriveName
        {
            get
            {
                // Takes the first two characters, for example "E:\" gives "E:". A non-empty root
                // shorter than two characters throws ArgumentOutOfRangeException.
                return m_rootDirectory == string.Empty ? string.Empty : m_rootDirectory.Substring(0, 2);
            }
        }

        /// <summary>
        /// Gets a value indicating if a handle is open on the drive
        /// </summary>
        public bool HaveOpenHandle
        {
            get
            {
                // A handle that is null or failed to open both count as not open.
                return m_driveHandle == null ? false : !m_driveHandle.IsInvalid;
            }
        }

        /// <summary>
        /// Gets the root directory of the CD/DVD drive
        /// </summary>
        public string RootDirectory
        {
            get
            {
                return m_rootDirectory;
            }
        }

        /// <summary>
        /// Checks to see if a disc is loaded in the drive and ready.
        /// </summary>
        /// <returns>True if a disc is loaded and ready; otherwise return false.</returns>
        public bool IsDiscReady()
        {
            // Each query opens the device, issues one IOCTL and releases the handle, so no handle
            // is held between calls.
            if (!HaveOpenHandle)
            {
                CreateHandle();
            }

            if (HaveOpenHandle)
            {
                uint bytesReturned = 0;
                // StorageCheckVerify succeeds only when media is present and ready. A nonzero
                // return means success.
                if (Functions.DeviceIoControl( m_driveHandle, IOControlCode.StorageCheckVerify, IntPtr.Zero, 0, IntPtr.Zero, 0,
                                               ref bytesReturned, IntPtr.Zero) != Constants.FALSE)
                {
                    DiscIsLoaded = true;
                    SetDiscName();
                }
                else
                {
                    DiscName = NO_DISC;
                    DiscIsLoaded = false;
                }
            }
            else
            {
                DiscName = NO_DISC;
                DiscIsLoaded = false;
            }

            ReleaseHandle();
            return DiscIsLoaded;
        }

        private void SetDiscName()
        {
            string value;
            try
            {
                var drive =  new DriveInfo(m_rootDirectory);
                // A volume that is not ready or raises IOException is reported as BLANK_DISC.
                // Other exceptions from DriveInfo, such as ArgumentException for an empty root,
                // are not caught.
                value = drive.IsReady ? drive.VolumeLabel : BLANK_DISC;
            }
            catch(IOException)
            {
                value = BLANK_DISC;
            }
            DiscName = value;
        }

        /// <summary>
        /// Call after device was removed
        /// </summary>
        public void Disconnect()
        {
            // Raises DiscRemoved without changing DiscIsLoaded or DiscName.
            ReleaseHandle();
            OnEvent(DiscRemoved);
        }

        private void CreateHandle()
        {
            // A stale handle, whether closed or invalid, is discarded so that a fresh one is
            // opened below.
            if (m_driveHandle != null)
            {
                if (m_driveHandle.IsInvalid || m_driveHandle.IsClosed)
                {
                    m_driveHandle.Close();
                    m_driveHandle.Dispose();
                    m_driveHandle = null;
                }
            }

            if (m_driveHandle == null)
            {
                // The \\.\ prefix opens the volume device itself, for example "E:" becomes
                // "\\.\E:". Read-sharing lets other readers keep the drive open.
                string driveName = string.Format(@"\\.\{0}", DriveName);
                m_driveHandle = Functions.CreateFile(driveName, Constants.GenericRead, Constants.FILE_SHARE_READ,
                                                     IntPtr.Zero, Constants.OpenExisting, 0,
                                                     IntPtr.Zero);
            }
        }

        /// <summary>
        /// Closes the trays or doors of a CD/DVD drive.
        /// </summary>
        public void CloseDoor()
        {
            if (!HaveOpenHandle)
            {
                CreateHandle();
            }

            if (HaveOpenHandle)
            {
                uint bytesReturned = 0;
                // The result is ignored, so a drive that cannot close its tray reports nothing.
                Functions.DeviceIoControl(m_driveHandle, IOControlCode.StorageLoadMedia, IntPtr.Zero, 0, IntPtr.Zero, 0,
                                          ref bytesReturned, IntPtr.Zero);
            }

            ReleaseHandle();
        }

        /// <summary>
        /// Opens the trays or doors of a CD/DVD drive.
        /// </summary>
        public void OpenDoor()
        {
            if (!HaveOpenHandle)
            {
                CreateHandle();
            }

            if (HaveOpenHandle)
            {
                uint bytesReturned = 0;
                // The result is ignored, so a failed eject reports nothing.
                Functions.DeviceIoControl(m_driveHandle, IOControlCode.StorageEjectMedia, IntPtr.Zero, 0, IntPtr.Zero, 0,
                                          ref bytesReturned, IntPtr.Zero);
            }

            ReleaseHandle();
        }

        /// <summary>
        /// Processes windows messages to detect when changes occur to the devices connected to the computer.
        /// </summary>
        /// <param name="message">A windows message.</param>
        /// <returns>True if the message matches what is expected for the device object; otherwise return false.</returns>
        public bool ProcessWindowsMessage(Message message)
        {
            bool handled    = false;
            var volume      = HardwareManager.GetVolumeHeader(message);
            IntPtr wParam   = message.WParam;

            // Only the wParam event type is examined; message.Msg is not checked here.
            switch (wParam.ToInt32())
            {
                //A device or piece of media has been inserted and is now available.
                case WindowsMessages.DBT_DEVICEARRIVAL:           
                    // Only volume notifications flagged as media changes count. Attaching or
                    // detaching the drive itself leaves state unchanged, and the method returns
                    // false.
                    if (volume.dbcv_flags == Constants.VolumeChangeFlags.Media)
                    {
                        // State is updated before the event is raised so that handlers read the
                        // new DiscIsLoaded and DiscName.
                        DiscIsLoaded = true; 
                        SetDiscName();
                        OnEvent(DiscInserted);
                        handled = true;
                    }
                    break;
                //A device or piece of media has been removed.
                case WindowsMessages.DBT_DEVICEREMOVECOMPLETE:   
                    if (volume.dbcv_flags == Constants.VolumeChangeFlags.Media)
                    {
                        DiscIsLoaded = false;   
                        DiscName = NO_DISC;
                        OnEvent(DiscRemoved);
                        handled = true;
                    }
                    break;
            }

            return handled;
        }

        private void ReleaseHandle()
        {
            if (m_driveHandle != null)
            {
                m_driveHandle.Dispose();
                m_driveHandle = null;
            }
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread. A null delegate means there are no
        /// subscribers.
        /// </summary>
        private void OnEvent(EventHandler<EventArgs> eventToFire)
        {
            if (eventToFire != null)
            {
                eventToFire(this, EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            return DriveName;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Only the first call releases the handle; later calls do nothing.
            if (!m_isDisposed)
            {
                ReleaseHandle();
                m_isDisposed = true;
            }
        }

        #region Properties
		 
        /// <summary>
        /// Represents the method that will handle the PropertyChanged event raised when a property is changed on a component.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion Properties
        private bool m_discIsLoaded;
        private SafeFileHandle m_driveHandle;
        private readonly string m_rootDirectory;
        private bool m_isDisposed;
        private string m_discName;
    }
}
