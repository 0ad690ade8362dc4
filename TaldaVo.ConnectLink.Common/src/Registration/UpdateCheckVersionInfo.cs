/*
 * Carries the string values of an update check as plain public fields; the class has no logic, so
 * every field stays null until assigned.
 */
namespace TaldaVo.ConnectLink.Common.Registration
{
    public class UpdateCheckVersionInfo
    {
        public string url;
        public string rename_filename;
        public string version;
        public string intermediateVersion;
        public string command;
        public string releaseNotes;
        public string instructions;
        public string updateCRC;
    }
}
