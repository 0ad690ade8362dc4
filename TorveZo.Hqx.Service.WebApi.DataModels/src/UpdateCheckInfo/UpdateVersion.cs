/*
 * Holds a four-part version in its parts, in a packed numeric form and as a display string,
 * together with an optional date kept as a raw string. It can be filled from a registry key, an
 * XML element or a plain string. Each ParseVersion returns false on null input without changing
 * any field.
 */
using System;
using System.Xml;
using Microsoft.Win32;

namespace TorveZo.Hqx.Service.WebApi.DataModels.UpdateCheckInfo
{
    public class UpdateVersion
    {
        private string _dateString = "";
        /// <summary>
        /// Packs Major into the top 8 bits, Minor into the next 8 and Release into the low 16;
        /// Build is not included.
        /// </summary>
        public uint Version = 0;
        public int Major = 0;
        public int Minor = 0;
        public int Release = 0;
        public int Build = 0;
        public string DisplayVersion = "";
        public bool IsDevBuild = false;


        /// <summary>
        /// Reads the stored string as four year digits, then two month digits and two day digits.
        /// An empty string gives DateTime.MinValue, while a shorter or non-numeric string throws.
        /// </summary>
        public DateTime Date
        {
            get
            {
                if (!string.IsNullOrEmpty(_dateString))
                {
                    string year = _dateString.Substring(0, 4);
                    string month = _dateString.Substring(4, 2);
                    string day = _dateString.Substring(6, 2);
                    return new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
                }
                return DateTime.MinValue;
            }
        }



        /// <summary>
        /// Reads InstallDate, the Version DWORD and DisplayVersion. Major, Minor and Release come
        /// from the packed number. Build is set only when DisplayVersion has four parts; otherwise
        /// it keeps its previous value.
        /// </summary>
        public bool ParseVersion(RegistryKey key)
        {
            if (key == null)
            {
                return false;
            }
            _dateString = (string)key.GetValue("InstallDate");

            Version = (uint)(int)key.GetValue("Version");
            // For 0x01020003 the result is Major 1, Minor 2 and Release 3.
            Major = ((int)Version & unchecked((int)0xff000000)) >> 24;
            Minor = ((int)Version & 0x00ff0000) >> 16;
            Release = ((int)Version & 0x0000ffff);

            DisplayVersion = (string)key.GetValue("DisplayVersion");
            string[] split = DisplayVersion.Split(new[] { '.' });

            if (split.Length == 4)
            {
                Build = int.Parse(split[3]);
            }

            return true;
        }

        public bool ParseVersion(XmlElement s)
        {
            if (s == null)
            {
                return false;
            }
            DisplayVersion = s.Attributes["version"] != null ? s.Attributes["version"].Value : "";
            string[] split = DisplayVersion.Split(new[] { '.' });
            if (split.Length != 4)
            {
                return false;
            }

            Major = int.Parse(split[0]);
            Minor = int.Parse(split[1]);
            Release = int.Parse(split[2]);
            Build = int.Parse(split[3]);

            Version = (uint)((Major << 24) | (Minor << 16) | Release);

            // The date attribute is stored raw and decoded only when Date is read.
            _dateString = s.Attributes["date"] != null ? s.Attributes["date"].Value : "";
            return true;
        }

        /// <summary>
        /// Parses the same way from a plain string, but clears the date so that Date returns
        /// MinValue.
        /// </summary>
        public bool ParseVersion(string version)
        {
            if (version == null)
            {
                return false;
            }
            DisplayVersion = version;
            string[] split = DisplayVersion.Split(new[] { '.' });
            if (split.Length != 4)
            {
                return false;
            }

            Major = int.Parse(split[0]);
            Minor = int.Parse(split[1]);
            Release = int.Parse(split[2]);
            Build = int.Parse(split[3]);

            Version = (uint)((Major << 24) | (Minor << 16) | Release);
            _dateString = string.Empty;
            return true;
        }
    }
}
