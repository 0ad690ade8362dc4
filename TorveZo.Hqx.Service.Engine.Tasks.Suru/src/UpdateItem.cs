/*
 * Describes one product entry in an update manifest and checks whether that product is already
 * installed. Parse fills the fields from one XML element's attributes and its change notes.
 * IsValidUpdate then decides whether the entry has enough data to act on. The four installed
 * checks read an uninstall registry key under the current user or the local machine into
 * CurrentVersion. They all write the same IsInstalled flag and CurrentVersion, so the most recent
 * check decides both. Parse must run first, because the other checks read the fields it sets.
 */
namespace TorveZo.Hqx.Service.Engine.Tasks.Suru
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Microsoft.Win32;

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

        public bool IsDevBuild;

        public string DevBuildRoles = "";

        public string PatchSequence = "";

        public List<string> Changes = new List<string>();

        public UpdateVersion CurrentVersion = new UpdateVersion();

        public UpdateVersion RemoteVersion = new UpdateVersion();

        public bool IsInstalled;

        /// <summary>
        /// Dev-build roles appear only for dev builds, e.g. version "2.0.0.9869", code "ABC", dev
        /// build, roles "qa" gives 2.0.0.9869 - ABC DevBuild for "qa".
        /// </summary>
        public override string ToString()
        {
            var retVal = string.Format("{0} - {1}", LatestVersion, ProductCode);

            if (IsDevBuild)
            {
                retVal += " DevBuild";

                if (!string.IsNullOrEmpty(DevBuildRoles))
                {
                    retVal += string.Format(" for \"{0}\"", DevBuildRoles);
                }
            }

            return retVal;
        }

        public bool Parse(XmlElement s)
        {
            // When RemoteVersion rejects the element, Parse returns false before any field is
            // assigned, so the fields keep their earlier values.
            if (!RemoteVersion.ParseVersion(s))
            {
                return false;
            }

            // A missing attribute becomes an empty string rather than null, which is what
            // IsValidUpdate tests for.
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
            // The check is a lowercase prefix match, so "True" and "TRUE" count and a missing
            // attribute means false.
            IsDevBuild = s.Attributes["is_dev_build"] != null && s.Attributes["is_dev_build"].Value.ToLower().StartsWith("true");
            DevBuildRoles = s.Attributes["dev_roles"] != null ? s.Attributes["dev_roles"].Value : "";
            PatchSequence = s.Attributes["patchsequence"] != null ? s.Attributes["patchsequence"].Value : "";
            CRC = s.Attributes["update_crc"] != null ? s.Attributes["update_crc"].Value : "";

            // RemoteVersion gets the dev flag only after the attribute has been read.
            RemoteVersion.IsDevBuild = IsDevBuild;

            // The text of each changes/change element is split only on CRLF with empty lines
            // dropped, so text joined by bare LF stays one entry. Lines are appended, so a second
            // Parse on the same instance adds to the earlier list.
            var nodeList = s.SelectNodes("changes/change");
            foreach (XmlElement xmlElement in nodeList)
            {
                var changeText = xmlElement.InnerText;
                var strings = changeText.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in strings)
                {
                    Changes.Add(line);
                }
            }

            return true;
        }

        public bool UserHasPermissionToInstall()
        {
            return true;
        }

        // Sanity check that instance is set up with enough info to consider an update
        public bool IsValidUpdate()
        {
            // Either product code is enough: ProductCode is tested when it is set, and
            // ProductCodeAfterUpdate otherwise. Command, CommandLine and CRC are not required.
            if (
              string.IsNullOrEmpty(
              string.IsNullOrEmpty(ProductCode)
              ? ProductCodeAfterUpdate
              : ProductCode)
              || string.IsNullOrEmpty(LatestVersion)
              || string.IsNullOrEmpty(DisplayName)
              || string.IsNullOrEmpty(BaseSite)
              || string.IsNullOrEmpty(File)
            )
            {
                return false;
            }

            return true;
        }

        public bool IsInstalledCurrentUser()
        {
            // The code is wrapped in braces here, so it must be stored without them, e.g. "ABC"
            // opens ...\Uninstall\{ABC}, read-only.
            var key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{" + ProductCode + "}";

            using (var key1 = Registry.CurrentUser.OpenSubKey(key, false))
            {
                // Whatever ParseVersion reports for this key, including a missing one, replaces
                // any earlier IsInstalled result.
                IsInstalled = CurrentVersion.ParseVersion(key1);
                return IsInstalled;
            }
        }

        public bool IsInstalledAllUsers()
        {
            var key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{" + ProductCode + "}";

            // Same lookup as the current-user check, but under HKEY_LOCAL_MACHINE for machine-wide
            // installs.
            using (var key1 = Registry.LocalMachine.OpenSubKey(key, false))
            {
                IsInstalled = CurrentVersion.ParseVersion(key1);
                return IsInstalled;
            }
        }

        public bool IsUpdateProductCodeInstalledCurrentUser()
        {
            // Looks for the code the product is expected to have after updating, under the current
            // user.
            var key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{" + ProductCodeAfterUpdate + "}";

            using (var key1 = Registry.CurrentUser.OpenSubKey(key, false))
            {
                IsInstalled = CurrentVersion.ParseVersion(key1);
                return IsInstalled;
            }
        }

        public bool IsUpdateProductCodeInstalledAllUsers()
        {
            var key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{" + ProductCodeAfterUpdate + "}";

            using (var key1 = Registry.LocalMachine.OpenSubKey(key, false))
            {
                // Overwrites CurrentVersion with the version found under the post-update code for
                // all users.
                IsInstalled = CurrentVersion.ParseVersion(key1);
                return IsInstalled;
            }
        }
    }
}
