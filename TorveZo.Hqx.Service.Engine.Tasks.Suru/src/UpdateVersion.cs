/*
 * Holds one product version read from a registry key, an XML element or a dotted string; each
 * ParseVersion fills the parts and packs Major, Minor and Release into the unsigned Version used
 * for ordering, and Date is parsed from the stored date string on every read.
 */
namespace TorveZo.Hqx.Service.Engine.Tasks.Suru
{
    using System;
    using System.Xml;
    using Microsoft.Win32;

    public class UpdateVersion
    {
        private string _dateString = "";
        public uint Version;
        public string DisplayVersion = "";
        public int Major;
        public int Minor;
        public int Release;
        public int Build;
        public bool IsDevBuild;
        public DateTime Date
        {
            get
            {
                if (string.IsNullOrEmpty(_dateString))
                {
                    return DateTime.MinValue;
                }

                // YYYY-MM-DD or YYYYMMDD
                var yearString = _dateString.Substring(0, 4);
                // A length of 8 reads month at index 4 and day at 6; any other length assumes
                // separators, so a short or non-numeric string throws.
                var dayString = _dateString.Length == 8 ? _dateString.Substring(6, 2) : _dateString.Substring(8, 2);
                var monthString = _dateString.Length == 8 ? _dateString.Substring(4, 2) : _dateString.Substring(5, 2);
                return new DateTime(int.Parse(yearString), int.Parse(monthString), int.Parse(dayString));
            }
        }

        public bool ParseVersion(RegistryKey key)
        {
            // version in registry is coded as integer or 4 bytes with 3 used for major, minor, release
            // i.e. 1.99.111 is coded as x0163006f version
            // this routine is not permissive

            if (null == key)
            {
                return false;
            }

            _dateString = (string)key.GetValue("InstallDate");

            // The Version value must be stored as an integer (DWORD); unboxing anything else, or a
            // missing value, throws.
            Version = (uint)(int)key.GetValue("Version");

            Major = (int)(Version & 0xFF000000) >> 24;
            Minor = (int)((Version & 0xFF0000) >> 16);
            // Release takes the whole low 16 bits, so it can range up to 65535.
            Release = (int)((Version & 0xFFFF));
            DisplayVersion = (string)key.GetValue("DisplayVersion");

            var bits = DisplayVersion.Split(new[] { '.' });
            // Build comes only from a four-part DisplayVersion; otherwise it keeps its earlier
            // value.
            if (bits.Length == 4)
            {
                Build = int.Parse(bits[3]);
            }

            return true;
        }

        public bool ParseVersion(XmlElement s)
        {
            if (s == null)
            {
                return false;
            }

            // A missing version attribute gives an empty string, which splits to one part and
            // fails below.
            DisplayVersion = s.Attributes["version"] != null ? s.Attributes["version"].Value : "";

            var bits = DisplayVersion.Split(new[] { '.' });
            if (bits.Length != 4)
            {
                return false;
            }

            Major = int.Parse(bits[0]);
            Minor = int.Parse(bits[1]);
            Release = int.Parse(bits[2]);
            Build = int.Parse(bits[3]);


            Version = (uint)((Major << 24) | (Minor << 16) | Release);
            _dateString = s.Attributes["date"] != null ? s.Attributes["date"].Value : "";

            return true;
        }


        public bool ParseVersion(string version)
        {
            if (null == version)
            {
                return false;
            }

            DisplayVersion = version;

            var bits = DisplayVersion.Split(new[] { '.' });
            if (bits.Length != 4)
            {
                return false;
            }

            Major = int.Parse(bits[0]);
            Minor = int.Parse(bits[1]);
            Release = int.Parse(bits[2]);
            Build = int.Parse(bits[3]);

            Version = (uint)((Major << 24) | (Minor << 16) | Release);

            // Clearing the date makes Date return DateTime.MinValue for a version parsed from
            // text.
            _dateString = string.Empty;

            return true;
        }
    }
}
