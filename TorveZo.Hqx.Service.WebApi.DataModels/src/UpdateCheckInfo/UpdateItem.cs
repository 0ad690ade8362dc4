/*
 * Describes one product update, read from an XML element, and checks it against the Windows
 * Uninstall registry entries. Parse fills RemoteVersion and the string fields from attributes, and
 * IsValidUpdate checks that the required ones are present. The four IsInstalled methods fill
 * CurrentVersion from the local registry, so comparing remote and current versions needs Parse and
 * then one of them. IsInstalled and CurrentVersion are shared by all four checks and hold whatever
 * the last call left there.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;

namespace TorveZo.Hqx.Service.WebApi.DataModels.UpdateCheckInfo
{
    public class UpdateItem
    {
        public string ProductCode = "";
        public string ProductCodeAfterUpdate = "";
        public string LatestVersion = "";
        public string DisplayName = "";
        public string BaseSite = "";
        public string ChangeListFile = "";
        public string File = "";
        public string Command = "";
        public string CommandLine = "";
        public string RenameTo = "";
        public string CRC = "";
        
        public string DevBuildRoles = "";
        public bool IsDevBuild;
        
        public string PatchSequence = "";

        public bool IsInstalled;

        public List<string> Changes = new List<string>();

        public UpdateVersion CurrentVersion = new UpdateVersion();
        public UpdateVersion RemoteVersion = new UpdateVersion();
        public override string ToString()
        {
            string v = string.Format("{0} - {1}", LatestVersion, ProductCode);
            if (IsDevBuild)
            {
                v += " DevBuild";
                if (!string.IsNullOrEmpty(DevBuildRoles))
                {
                    v += string.Format(" for \"{0}\"", DevBuildRoles);
                }
            }
            return v;
        }

        /// <summary>
        /// Returns false when the version attribute is missing or does not have exactly four
        /// dot-separated parts; in that case only RemoteVersion may have changed. On success, each
        /// missing attribute becomes an empty string.
        /// </summary>
        public bool Parse(XmlElement s)
        {
            if (!RemoteVersion.ParseVersion(s))
            {
                return false;
            }

            ProductCode = s.Attributes["productcode"] != null ? s.Attributes["productcode"].Value : "";
            ProductCodeAfterUpdate = s.Attributes["productcode_afterupdate"] != null ? s.Attributes["productcode_afterupdate"].Value : "";

            DisplayName = s.Attributes["name"] != null ? s.Attributes["name"].Value : "";
            LatestVersion = s.Attributes["version"] != null ? s.Attributes["version"].Value : "";
            BaseSite = s.Attributes["basesite"] != null ? s.Attributes["basesite"].Value : "";
            ChangeListFile = s.Attributes["changes"] != null ? s.Attributes["changes"].Value : "";
            File = s.Attributes["update"] != null ? s.Attributes["update"].Value : "";
            Command = s.Attributes["update_cmd"] != null ? s.Attributes["update_cmd"].Value : "";
            CommandLine = s.Attributes["update_cmdline"] != null ? s.Attributes["update_cmdline"].Value : "";
            RenameTo = s.Attributes["update_renameto"] != null ? s.Attributes["update_renameto"].Value : "";
            // A prefix test on the lowercased value, so "True" and "TRUE" both count, and a
            // missing attribute means false.
            IsDevBuild = (s.Attributes["is_dev_build"] != null) && s.Attributes["is_dev_build"].Value.ToLower().StartsWith("true");
            DevBuildRoles = s.Attributes["dev_roles"] != null ? s.Attributes["dev_roles"].Value : "";
            PatchSequence = s.Attributes["patchsequence"] != null ? s.Attributes["patchsequence"].Value : "";
            CRC = s.Attributes["update_crc"] != null ? s.Attributes["update_crc"].Value : "";

            // Copied so that the remote version carries the dev-build flag as well.
            RemoteVersion.IsDevBuild = IsDevBuild;
            
            // The text of each change element is split on CRLF only and empty lines are dropped,
            // so lines separated by a bare LF stay together. Lines are appended, so parsing the
            // same item twice duplicates them.
            var nodelist = s.SelectNodes("changes/change");
            foreach (XmlElement change in nodelist)
            {
                string[] split = change.InnerText.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in split)
                {
                    Changes.Add(str);
                }
            }

            return true;
        }

        public bool UserHasPermissionToInstall()
        {
            return true;
        }

        public bool IsValidUpdate()
        {
            // Uses ProductCode, or ProductCodeAfterUpdate when ProductCode is empty. It also
            // requires LatestVersion, DisplayName, BaseSite and File; Command, CRC and the other
            // fields may be empty.
            return
                !string.IsNullOrEmpty(string.IsNullOrEmpty(ProductCode) ? ProductCodeAfterUpdate : ProductCode) &&
                !string.IsNullOrEmpty(LatestVersion) &&
                !string.IsNullOrEmpty(DisplayName) &&
                !string.IsNullOrEmpty(BaseSite) &&
                !string.IsNullOrEmpty(File);
        }

        /// <summary>
        /// Looks up the braced product code under the current user's Uninstall key, opened
        /// read-only. A missing key gives null, which ParseVersion turns into false.
        /// </summary>
        public bool IsInstalledCurrentUser()
        {
            string key = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{" + ProductCode + "}";
            using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(key, false))
            {
                // IsInstalled is overwritten on every call, while CurrentVersion changes only when
                // the key exists.
                IsInstalled = CurrentVersion.ParseVersion(registryKey);
                return IsInstalled;
            }
        }

        /// <summary>
        /// The same check as IsInstalledCurrentUser, but in the machine-wide hive.
        /// </summary>
        public bool IsInstalledAllUsers()
        {
            string key = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{" + ProductCode + "}";
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key, false))
            {
                IsInstalled = CurrentVersion.ParseVersion(registryKey);
                return IsInstalled;
            }
        }

        /// <summary>
        /// The same as IsInstalledCurrentUser, but keyed by ProductCodeAfterUpdate.
        /// </summary>
        public bool IsUpdateProductCodeInstalledCurrentUser()
        {
            string key = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{" + ProductCodeAfterUpdate + "}";
            using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(key, false))
            {
                IsInstalled = CurrentVersion.ParseVersion(registryKey);
                return IsInstalled;
            }
        }

        /// <summary>
        /// The machine-wide check, keyed by ProductCodeAfterUpdate.
        /// </summary>
        public bool IsUpdateProductCodeInstalledAllUsers()
        {
            string key = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{" + ProductCodeAfterUpdate + "}";
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key, false))
            {
                IsInstalled = CurrentVersion.ParseVersion(registryKey);
                return IsInstalled;
            }
        }
    }
}
