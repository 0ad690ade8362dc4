using System;
using Microsoft.Win32;
namespace UploadServiceCommon
{   
    internal class UtilityFunctions
    {
        /// <summary>
        /// Returns an empty string when the key or value is missing or any error occurs, so callers
        /// must check for empty rather than catch.
        /// </summary>
        public static string InstallPath
        {
            get
            {
                string path = string.Empty;
                try
                {
                    // Opened read-only, so admin rights are not needed; any failure falls
                    // into the catch and yields an empty path.
                    RegistryKey preferenceRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DraraRio\DraraRio HQ", false);
                    if (preferenceRegistryKey != null)
                        path = preferenceRegistryKey.GetValue("InstallPath") as String ?? string.Empty;
                }
                catch (Exception) { }
                return path;
            }
        }               
    }
}
