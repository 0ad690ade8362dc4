using System;
using System.IO;
using System.Linq;
using System.Windows;
using ConnectLink.DeviceUpdates;
using ConnectLink.Hardware;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;

namespace ConnectLink.Instruction
{
    /// <summary>
    /// What the steps of a device's update guide do with the device (StepActionHandler calls them by the
    /// step's action name). The update itself is done by the device's update control (UpdateCCU,
    /// UpdateSR24, UpdateST33Qplus), shown in the update window in place of the guide; when it ends, the
    /// window shows the guide again, at its error or cancel step when the update did not finish.
    /// </summary>
    public abstract class DeviceActions
    {
        public object DevicePath { get; set; }

        public Product Device { get; set; }

        public abstract bool CheckConnected();

        public virtual bool Connect()
        {
            return CheckConnected();
        }

        public virtual bool CheckDisconnected()
        {
            return !CheckConnected();
        }

        public virtual bool Disconnect()
        {
            return CheckDisconnected();
        }

        /// <summary>The update service has a newer package for the device (the update control downloads it).</summary>
        public virtual bool DownloadFirmware()
        {
            var registration = AppLauncher.Instance.Registration;
            UpdateCheckVersionInfo info = new UpdateCheck(Device).CheckForUpdate(registration.Contact.EmailAddress,
                                                                                  registration.LoggedIn ? registration.Password : null);
            if (info == null || string.IsNullOrEmpty(info.version))
            {
                return false;
            }
            Device.LatestSoftwareVersion = info.version;
            return true;
        }

        /// <summary>The update control marked the new version as pending once it wrote it, and the device is back.</summary>
        public virtual bool VerifyUpdated()
        {
            return CheckConnected() && !string.IsNullOrEmpty(Device.PendingVersion);
        }

        public bool UpdateFirmware(object wind, InstructionStep step)
        {
            var window = wind as UpdateInstructionWindow;
            object control = CreateUpdateControl(step, complete =>
            {
                if (window == null)
                {
                    return;
                }
                switch (complete)
                {
                    case UpdateCompleteType.Complete:
                        window.RemoveInstruction();
                        break;
                    case UpdateCompleteType.Cancelled:
                        window.ShowCancelledInstruction();
                        break;
                    default:
                        window.ShowErrorInstruction();
                        break;
                }
            });
            if (control == null || window == null)
            {
                return false;
            }
            window.SetInstruction(control);
            return true;
        }

        /// <summary>Finds the device: its path, "CANCEL" when the user gave up, or null.</summary>
        public abstract object GetDeviceInformation(object wind, InstructionStep step, string url);

        /// <summary>
        /// The device's update control, for UpdateInstructionWindow.SetInstruction, which takes it as an object:
        /// a WPF type here would keep Mono (no WPF) from setting up these classes, which the guide's steps run.
        /// </summary>
        protected abstract object CreateUpdateControl(InstructionStep step, Action<UpdateCompleteType> completed);

        /// <summary>Devices that show up as a removable drive: the user picks the drive (ThumbSelect).</summary>
        protected object SelectDrive(object wind, InstructionStep step)
        {
            var select = new ThumbSelect(Device, DevicePath as string, step, 0);
            var dialog = new Window
            {
                Content = select,
                Owner = wind as Window,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            object result = "CANCEL";
            select.SelectionComplete += (s, e) =>
            {
                result = e.Type == UpdateCompleteType.Complete ? e.Result : "CANCEL";
                dialog.Close();
            };
            dialog.ShowDialog();
            return result;
        }

        protected bool DriveConnected()
        {
            string drive = DevicePath as string;
            return !string.IsNullOrEmpty(drive) && Directory.Exists(drive) &&
                   HardwareManager.Instance.NormalDrives.Any(d => string.Equals(d.Name, drive, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Camera control unit: a removable drive that takes the unpacked update package.</summary>
    public class ActionCCU : DeviceActions
    {
        public override bool CheckConnected()
        {
            return DriveConnected();
        }

        public override object GetDeviceInformation(object wind, InstructionStep step, string url)
        {
            return SelectDrive(wind, step);
        }

        protected override object CreateUpdateControl(InstructionStep step, Action<UpdateCompleteType> completed)
        {
            var control = new UpdateCCU(Device, DevicePath as string, step);
            control.UpdateComplete += (s, e) => completed(e);
            return control;
        }
    }

    /// <summary>SR-24 locator: a removable drive; UpdateSR24 writes the files that the locator flashes at its next start.</summary>
    public class ActionsSR24 : DeviceActions
    {
        public override bool CheckConnected()
        {
            return DriveConnected();
        }

        public override object GetDeviceInformation(object wind, InstructionStep step, string url)
        {
            return SelectDrive(wind, step);
        }

        protected override object CreateUpdateControl(InstructionStep step, Action<UpdateCompleteType> completed)
        {
            var control = new UpdateSR24(Device, DevicePath as string, step);
            control.UpdateComplete += (s, e) => completed(e);
            return control;
        }
    }

    /// <summary>ST-33Q+ transmitter: a Q-Ring HID device, programmed by QRingProgrammer.</summary>
    public class ActionsSt33qPlus : DeviceActions
    {
        public override bool CheckConnected()
        {
            return HardwareManager.Instance.QRings.Any(q => q.DevicePath == DevicePath as string);
        }

        /// <summary>The connected Q-Ring; with several, the first.</summary>
        public override object GetDeviceInformation(object wind, InstructionStep step, string url)
        {
            var qring = HardwareManager.Instance.QRings.FirstOrDefault();
            return qring != null ? qring.DevicePath : null;
        }

        protected override object CreateUpdateControl(InstructionStep step, Action<UpdateCompleteType> completed)
        {
            var control = new UpdateST33Qplus(Device, DevicePath as string, step);
            control.UpdateComplete += (s, e) => completed(e);
            return control;
        }
    }
}
