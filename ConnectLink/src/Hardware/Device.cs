namespace ConnectLink.Hardware
{
    /// <summary>
    /// One device interface of a DeviceClass: its SetupAPI data, interface path and index.
    /// </summary>
    public class Device
    {
        internal Device(DeviceClass deviceClass, Native.SP_DEVINFO_DATA deviceInfoData, string path, int index)
        {
            DeviceClass = deviceClass;
            DeviceInfoData = deviceInfoData;
            Path = path;
            Index = index;
        }

        public DeviceClass DeviceClass { get; private set; }
        internal Native.SP_DEVINFO_DATA DeviceInfoData { get; private set; }
        public string Path { get; private set; }
        public int Index { get; private set; }
    }
}
