/*
 * Carries one drive event: names, path, connect or disconnect, device kind and letter.
 */
namespace TorveZo.Hqx.Service.Engine.Drive
{
    public class DriveDetectionData
    {
        public string Name;
        public string Path;
        public DriveDetectionEventType Event;
        public DriveDeviceType Type;

        public string DriveLetter;

    }
}
