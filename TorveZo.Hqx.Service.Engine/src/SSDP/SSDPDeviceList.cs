/*
 * Keeps the known devices keyed by Name and Serial and raises events as they appear and disappear.
 * AddDevice inserts new devices or refreshes the LastSeen of known ones, RefreshDevices drops
 * those older than a given age, and RemoveDevice drops one on request.
 */
namespace TorveZo.Hqx.Service.Engine.SSDP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class identifies the devices that we know exist on the network
    /// </summary>
    public class SSDPDeviceList
    {
        private List<SSDPDevice> _devices;

        public List<SSDPDevice> Devices {
            get { return _devices; }
        }

        public SSDPDeviceList()
        {
            _devices = new List<SSDPDevice>();
        }

        public void RemoveDevice(SSDPDevice device)
        {
            // Two null Names or two null Serials count as equal, since string equality accepts
            // null.
            var found = _devices.FirstOrDefault(p => p.Name == device.Name && p.Serial == device.Serial);
            if (found != null)
            {
                // Handlers run before the removal, while the device is still in the list.
                OnDeviceRemoved?.Invoke(this, found);
                _devices.RemoveAt(Devices.IndexOf(found));
            }
        }

        public void AddDevice(SSDPDevice device)
        {
            var found = _devices.FirstOrDefault(p => p.Name == device.Name && p.Serial == device.Serial);
            if (found == null)
            {
                device.LastSeen = DateTime.Now;
                _devices.Add(device);
                OnDeviceAdded?.Invoke(this, device);
            }
            else
            {
                // Only LastSeen changes; the other fields of the new reply, such as a changed
                // IpAddress, are discarded.
                _devices[_devices.IndexOf(found)].LastSeen = DateTime.Now;
            }
        }

        public void RefreshDevices(TimeSpan timeout)
        {
            var now = DateTime.Now;
            // Counting down keeps RemoveAt from shifting entries that have not been checked yet.
            for (int c = _devices.Count - 1; c > -1; c--)
            {
                if ((now - _devices[c].LastSeen) > timeout)
                {
                    OnDeviceRemoved?.Invoke(this, _devices[c]);
                    _devices.RemoveAt(c);
                }
            }
        }

        public delegate void DeviceAddedEvent(object sender, SSDPDevice deviceAdded);
        public event DeviceAddedEvent OnDeviceAdded;

        public delegate void DeviceRemovedEvent(object sender, SSDPDevice deviceRemoved);
        public event DeviceRemovedEvent OnDeviceRemoved;
    }
}
