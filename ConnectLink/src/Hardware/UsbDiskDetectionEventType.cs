namespace ConnectLink.Hardware
{
    /// <summary>
    /// What happened to a USB disk in a UsbDriveDetectionData.
    /// </summary>
    public enum UsbDiskDetectionEventType
    {
        Connected,
        Disconnected
    }
}
