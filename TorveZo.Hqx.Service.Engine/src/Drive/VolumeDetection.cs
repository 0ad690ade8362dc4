/*
 * Watches WMI for volume arrival and removal and republishes each one as a DriveDetectionData
 * through OnDriveEvent. Start builds a query-backed watcher and hooks VolumeChanged; Stop unhooks
 * and disposes it, so Start must run first. VolumeChanged prints every event property, copies the
 * drive name into DriveLetter and maps the numeric event type to Connected or Disconnected.
 */
namespace TorveZo.Hqx.Service.Engine.Drive
{
    using System;
    using System.Management;

    public class VolumeDetection
    {
        ManagementEventWatcher _volumeChangedWatcher;

        public delegate void DeviceEvent(object sender, DriveDetectionData deviceData);
        public delegate void DriveEvent(object sender, DriveDetectionData volumeData);

        public event DriveEvent OnDriveEvent;

        public void Start()
        {
            // In Win32_VolumeChangeEvent, type 2 is arrival and type 3 is removal, so other volume
            // changes never reach the handler.
            var queryString = @"SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2 or EventType = 3";
            var wquery = new WqlEventQuery(queryString);

            _volumeChangedWatcher = new ManagementEventWatcher(wquery);
            _volumeChangedWatcher.EventArrived += VolumeChanged;
            _volumeChangedWatcher.Start();
        }

        public void Stop()
        {
            // Before Start the watcher field is null, so calling Stop first throws here.
            _volumeChangedWatcher.EventArrived -= VolumeChanged;
            _volumeChangedWatcher.Stop();
            _volumeChangedWatcher.Dispose();
        }

        /// <summary>
        /// Called when there is a volume change event, that is not like a USB device.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The EventArgs.
        /// </param>
        internal void VolumeChanged(object sender, EventArrivedEventArgs e)
        {
            Console.WriteLine("A volume has changed!!!");

            try
            {
                foreach (PropertyData pd in e.NewEvent.Properties)
                {
                    Console.WriteLine("   ---" + pd.Name + " = " + pd.Value);
                }

                // Only DriveLetter and Event are filled here; Type keeps its default, Drive, and
                // Name and Path stay null.
                DriveDetectionData data = new DriveDetectionData()
                {
                    DriveLetter = (string)e.NewEvent.Properties["DriveName"].Value
                };

                // The unboxing cast needs the value to be boxed as UInt16; any other type throws
                // and is caught below.
                if((UInt16)e.NewEvent.Properties["EventType"].Value == 2)
                {
                    data.Event = DriveDetectionEventType.Connected;
                }
                else if((UInt16)e.NewEvent.Properties["EventType"].Value == 3)
                {
                    data.Event = DriveDetectionEventType.Disconnected;
                }
                else
                {
                    return;
                }

                // Exceptions thrown by subscribers also end in the catch below and do not reach
                // the watcher.
                OnDriveEvent?.Invoke(this, data);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in VolumeChanged:  " + ex);
            }
        }
    }
}
