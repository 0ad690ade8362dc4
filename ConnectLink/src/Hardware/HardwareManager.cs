using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.DeviceCommunications;
using TaldaVo.Squid;
using TaldaVo.Win32;

namespace ConnectLink.Hardware
{
    /// <summary>
    /// Finds and holds the devices the program works with: Squids, Q-Rings, video capture and
    /// audio input devices, removable drives and CD/DVD drives. A hidden window receives the
    /// system's device-change messages, updates the lists and raises NotifyGenericDevice.
    /// </summary>
    public class HardwareManager : IDisposable
    {
        /// <summary>
        /// USB ids of the Q-Ring (ST-33Q+); the tree names no product id for it, so the vendor's
        /// next id after the Squid camera is used.
        /// </summary>
        public static ushort QRING_VENDOR_ID = Squid.VENDOR_ID;
        public static ushort QRING_PRODUCT_ID = 0x0112;

        private static HardwareManager _instance;
        private readonly ClassLogger _logger = new ClassLogger(LoggingLibrary.SyviVex, "HardwareManager");
        private DeviceChangeWindow _window;

        private HardwareManager()
        {
            Squids = new ObservableCollection<Squid>();
            QRings = new ObservableCollection<HidDevice>();
            VideoCaptureDevices = new ObservableCollection<VideoCaptureDevice>();
            AudioInputDevices = new ObservableCollection<AudioInputDevice>();
            NormalDrives = new ObservableCollection<DriveInfo>();
            CdDvdDrives = new ObservableCollection<CdDvdDrive>();
            try
            {
                _window = new DeviceChangeWindow(this);
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "HardwareManager", "No device-change window", "Device changes are not followed");
            }
        }

        public static HardwareManager Instance
        {
            get { return _instance ?? (_instance = new HardwareManager()); }
        }

        public ObservableCollection<Squid> Squids { get; private set; }
        public ObservableCollection<HidDevice> QRings { get; private set; }
        public ObservableCollection<VideoCaptureDevice> VideoCaptureDevices { get; private set; }
        public ObservableCollection<AudioInputDevice> AudioInputDevices { get; private set; }
        public ObservableCollection<DriveInfo> NormalDrives { get; private set; }
        public ObservableCollection<CdDvdDrive> CdDvdDrives { get; private set; }

        /// <summary>
        /// Raised for every device interface that arrives or leaves.
        /// </summary>
        public event EventHandler<GenericDeviceEventArgs> NotifyGenericDevice;

        /// <summary>
        /// Lists the ready removable drives, and the CD/DVD drives.
        /// </summary>
        public void DetectDrives()
        {
            var present = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady).ToList();
            foreach (var gone in NormalDrives.Where(d => present.All(p => p.Name != d.Name)).ToList())
                NormalDrives.Remove(gone);
            foreach (var added in present.Where(p => NormalDrives.All(d => d.Name != p.Name)))
                NormalDrives.Add(added);
            ConnectCdDvdDrives();
        }

        /// <summary>
        /// Lists the CD/DVD drives and reads whether each holds a disc.
        /// </summary>
        public void ConnectCdDvdDrives()
        {
            var present = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.CDRom).Select(d => d.RootDirectory.FullName).ToList();
            foreach (var gone in CdDvdDrives.Where(d => !present.Contains(d.RootDirectory)).ToList())
            {
                CdDvdDrives.Remove(gone);
                gone.Dispose();
            }
            foreach (var root in present.Where(r => CdDvdDrives.All(d => d.RootDirectory != r)))
            {
                var drive = new CdDvdDrive(root);
                drive.IsDiscReady();
                CdDvdDrives.Add(drive);
            }
        }

        public void DetectSquids()
        {
            var found = HidFunctions.FindHidDevices(Squid.VENDOR_ID, Squid.PRODUCT_ID);
            foreach (var gone in Squids.Where(s => found.All(h => h.DevicePath != s.DevicePath)).ToList())
            {
                Squids.Remove(gone);
                gone.Dispose();
            }
            foreach (var hid in found.Where(h => Squids.All(s => s.DevicePath != h.DevicePath)))
            {
                var squid = new Squid(hid);
                squid.Connect();
                Squids.Add(squid);
            }
        }

        public void DetectQRings()
        {
            var found = HidFunctions.FindHidDevices(QRING_VENDOR_ID, QRING_PRODUCT_ID);
            foreach (var gone in QRings.Where(q => found.All(h => h.DevicePath != q.DevicePath)).ToList())
                QRings.Remove(gone);
            foreach (var hid in found.Where(h => QRings.All(q => q.DevicePath != h.DevicePath)))
                QRings.Add(hid);
        }

        public void DetectVideoCaptureDevices()
        {
            var found = GetDevices(FilterCategory.VideoInputDevice);
            foreach (var gone in VideoCaptureDevices.Where(v => found.All(d => d.DevicePath != v.DevicePath)).ToList())
                VideoCaptureDevices.Remove(gone);
            foreach (var dev in found.Where(d => VideoCaptureDevices.All(v => v.DevicePath != d.DevicePath)))
                VideoCaptureDevices.Add(new VideoCaptureDevice(dev.DevicePath) { Name = dev.Name });
        }

        public void DetectAudioInputDevices()
        {
            var found = GetDevices(FilterCategory.AudioInputDevice);
            foreach (var gone in AudioInputDevices.Where(a => found.All(d => d.DevicePath != a.DevicePath)).ToList())
                AudioInputDevices.Remove(gone);
            foreach (var dev in found.Where(d => AudioInputDevices.All(a => a.DevicePath != d.DevicePath)))
                AudioInputDevices.Add(new AudioInputDevice(dev.DevicePath) { Name = dev.Name });
        }

        /// <summary>
        /// True when a Squid camera is among the video capture devices.
        /// </summary>
        public bool FindSquidVideoDevice()
        {
            return VideoCaptureDevices.Any(v => VideoCaptureDevice.IsRigidVideoDevice(v.DevicePath));
        }

        /// <summary>
        /// The volume part of a WM_DEVICECHANGE message (empty when the message is not about a volume).
        /// </summary>
        internal static Native.DEV_BROADCAST_VOLUME GetVolumeHeader(Message message)
        {
            if (message.LParam == IntPtr.Zero)
                return new Native.DEV_BROADCAST_VOLUME();
            var header = (Native.DEV_BROADCAST_HDR)Marshal.PtrToStructure(message.LParam, typeof(Native.DEV_BROADCAST_HDR));
            if (header.dbch_devicetype != Native.DBT_DEVTYP_VOLUME)
                return new Native.DEV_BROADCAST_VOLUME();
            return (Native.DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(message.LParam, typeof(Native.DEV_BROADCAST_VOLUME));
        }

        public void Dispose()
        {
            if (_window != null)
            {
                _window.Dispose();
                _window = null;
            }
            foreach (var squid in Squids)
                squid.Dispose();
            foreach (var drive in CdDvdDrives)
                drive.Dispose();
        }

        private static DsDevice[] GetDevices(Guid category)
        {
            try
            {
                return DsDevice.GetDevicesOfCat(category) ?? new DsDevice[0];
            }
            catch (Exception)
            {
                return new DsDevice[0];
            }
        }

        private void OnDeviceChange(Message message)
        {
            int eventType = message.WParam.ToInt32();
            if (eventType != WindowsMessages.DBT_DEVICEARRIVAL && eventType != WindowsMessages.DBT_DEVICEREMOVECOMPLETE)
                return;
            foreach (var drive in CdDvdDrives.ToList())
                drive.ProcessWindowsMessage(message);

            var header = (Native.DEV_BROADCAST_HDR)Marshal.PtrToStructure(message.LParam, typeof(Native.DEV_BROADCAST_HDR));
            if (header.dbch_devicetype == Native.DBT_DEVTYP_VOLUME)
            {
                DetectDrives();
            }
            else if (header.dbch_devicetype == Native.DBT_DEVTYP_DEVICEINTERFACE)
            {
                string path = Marshal.PtrToStringUni(message.LParam + Marshal.OffsetOf(typeof(Native.DEV_BROADCAST_DEVICEINTERFACE), "dbcc_name").ToInt32());
                DetectSquids();
                DetectQRings();
                DetectVideoCaptureDevices();
                DetectAudioInputDevices();
                var handler = NotifyGenericDevice;
                if (handler != null)
                {
                    handler(this, new GenericDeviceEventArgs(
                        eventType == WindowsMessages.DBT_DEVICEARRIVAL ? GenericDeviceEventArgs.NotificationType.Add : GenericDeviceEventArgs.NotificationType.Remove,
                        path, ParseId(path, "vid_"), ParseId(path, "pid_")));
                }
            }
        }

        /// <summary>
        /// Reads the four hex digits after the tag, e.g. "pid_0110" gives 0x0110; 0 when absent.
        /// </summary>
        private static ushort ParseId(string path, string tag)
        {
            ushort id;
            int pos = path == null ? -1 : path.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
            if (pos < 0 || pos + tag.Length + 4 > path.Length)
                return 0;
            return ushort.TryParse(path.Substring(pos + tag.Length, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id) ? id : (ushort)0;
        }

        /// <summary>
        /// Hidden top-level window that receives WM_DEVICECHANGE for volumes and, once registered,
        /// for every device interface class.
        /// </summary>
        private sealed class DeviceChangeWindow : NativeWindow, IDisposable
        {
            private readonly HardwareManager _owner;
            private IntPtr _notification;

            public DeviceChangeWindow(HardwareManager owner)
            {
                _owner = owner;
                CreateHandle(new CreateParams());
                var filter = new Native.DEV_BROADCAST_DEVICEINTERFACE();
                filter.dbcc_size = Marshal.SizeOf(typeof(Native.DEV_BROADCAST_DEVICEINTERFACE));
                filter.dbcc_devicetype = Native.DBT_DEVTYP_DEVICEINTERFACE;
                IntPtr buffer = Marshal.AllocHGlobal(filter.dbcc_size);
                try
                {
                    Marshal.StructureToPtr(filter, buffer, false);
                    _notification = Native.RegisterDeviceNotification(Handle, buffer,
                        Native.DEVICE_NOTIFY_WINDOW_HANDLE | Native.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WindowsMessages.WM_DEVICECHANGE && m.LParam != IntPtr.Zero)
                    _owner.OnDeviceChange(m);
                base.WndProc(ref m);
            }

            public void Dispose()
            {
                if (_notification != IntPtr.Zero)
                {
                    Native.UnregisterDeviceNotification(_notification);
                    _notification = IntPtr.Zero;
                }
                DestroyHandle();
            }
        }
    }
}
