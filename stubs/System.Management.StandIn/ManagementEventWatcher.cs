// Stand-in for System.Management (WMI), which Mono does not implement: a watcher for the
// Win32_VolumeChangeEvent query only. It polls the mounted volumes (/proc/mounts) every second and
// raises EventArrived with DriveName, the mount point, and EventType (2 = a volume arrived, 3 = it went).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        public EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public class ManagementBaseObject
    {
        public ManagementBaseObject(PropertyDataCollection properties)
        {
            Properties = properties;
        }

        public PropertyDataCollection Properties { get; private set; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> _properties;

        public PropertyDataCollection(IEnumerable<PropertyData> properties)
        {
            _properties = properties.ToList();
        }

        public PropertyData this[string propertyName]
        {
            get { return _properties.First(p => p.Name == propertyName); }
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }

    public class PropertyData
    {
        public PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class ManagementEventWatcher : IDisposable
    {
        private readonly WqlEventQuery _query;
        private Timer _timer;
        private HashSet<string> _volumes;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            _query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            if (_query.QueryString.IndexOf("Win32_VolumeChangeEvent", StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new NotSupportedException("This stand-in watches Win32_VolumeChangeEvent only.");
            }
            _volumes = Volumes();
            _timer = new Timer(Poll, null, 1000, 1000);
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private static HashSet<string> Volumes()
        {
            return new HashSet<string>(File.ReadAllLines("/proc/mounts").Select(line => line.Split(' ')[1]));
        }

        private void Poll(object state)
        {
            var volumes = Volumes();
            foreach (var name in volumes.Except(_volumes))
            {
                Raise(name, 2);
            }
            foreach (var name in _volumes.Except(volumes))
            {
                Raise(name, 3);
            }
            _volumes = volumes;
        }

        private void Raise(string driveName, ushort eventType)
        {
            var handler = EventArrived;
            if (handler != null)
            {
                handler(this, new EventArrivedEventArgs(new ManagementBaseObject(new PropertyDataCollection(new[]
                {
                    new PropertyData("DriveName", driveName),
                    new PropertyData("EventType", eventType)
                }))));
            }
        }
    }
}
