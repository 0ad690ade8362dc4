/*
 * Holds a job group's name, color string, Guid and default-group flag, and derives a sort priority
 * from the color each time it is read. Groups round-trip as three text lines, name, color and
 * Guid, through ToString and Parse. Parse returns object, so a group can be stored as a value in
 * MetaData.
 */
using System;
using System.Windows.Media;
using TaldaVo.ConnectLink.Common.Locale;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    public class JobGroup
    {
        public Guid GroupId
        {
            get { return m_groupId; }
        }

        public string GroupColor
        {
            get { return m_groupColor; }
            set { m_groupColor = value; }
        }

        public string GroupName
        {
            get { return m_groupName; }
            set { m_groupName = value; }
        }

        public int GroupPriority
        {
            get { return HexStringToColorScore(m_groupColor); }
        }

        public bool IsDefaultGroup
        {
            get { return m_isDefaultGroup; }
            set { m_isDefaultGroup = value; }
        }

        #region HexStringToColor

        /// <summary>
        /// Returns 0 if the color string cannot be parsed, for example null or malformed. Otherwise
        /// R, G and B are scaled by 0.3, 0.59 and 0.11 and truncated. The score is the scaled
        /// color's brightness times 10000 plus its hue in degrees, so brightness dominates. For
        /// "#FFFFFFFF" the channels become 76, 150 and 28. Brightness (150+28)/2/255 gives 3490,
        /// the hue gives 96, and the score is 3586.
        /// </summary>
        private int HexStringToColorScore(string hex)
        {
            Color color;
            try
            {
                color = (Color) (ColorConverter.ConvertFromString(hex));
            }
            catch (Exception)
            {
                return 0;
            }

            System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(color.A, (int)(color.R * .3), (int)(color.G * .59), (int)(color.B * .11));
            int brightness = (int) (drawingColor.GetBrightness()*10000.0f);
            int hue = (int)drawingColor.GetHue();

            return brightness + hue;
        }

        #endregion HexStringToColor




        /// <summary>
        /// Defaults to opaque white and the localized "DefaultGroup" name; IsDefaultGroup stays
        /// false in every constructor.
        /// </summary>
        public JobGroup()
        {
            m_groupId = Guid.NewGuid();
            m_groupColor = "#FFFFFFFF";
            m_groupName = LocaleSelector.GetValue("DefaultGroup");
        }

        public JobGroup(string color, string name)
        {
            m_groupId = Guid.NewGuid();
            m_groupColor = color;
            m_groupName = name;
        }

        public JobGroup(Guid guid, string color, string name)
        {
            m_groupId = guid;
            m_groupColor = color;
            m_groupName = name;
        }

        /// <summary>
        /// The default constructor's Guid, color and localized name are replaced by the first three
        /// lines. A missing line reads as null. A missing or empty third line keeps the freshly
        /// generated Guid, and a third line that is not a valid Guid makes the Guid constructor
        /// throw.
        /// </summary>
        public static object Parse(string value)
        {
            var mHqxGroup = new JobGroup()
            {
                IsDefaultGroup = false
            };

            using (var sr = new System.IO.StringReader(value))
            {
                mHqxGroup.m_groupName = sr.ReadLine();
                mHqxGroup.m_groupColor = sr.ReadLine();
                var guid = sr.ReadLine();
                if (!string.IsNullOrEmpty(guid))
                    mHqxGroup.m_groupId = new Guid(guid);

                return mHqxGroup;
            }
        }

        /// <summary>
        /// Writes the layout Parse reads. Each value ends with a newline, and the Guid in its
        /// default hyphenated form is accepted back by new Guid(string).
        /// </summary>
        public override string ToString()
        {
            var stb = new System.Text.StringBuilder(512);
            stb.AppendLine(m_groupName);
            stb.AppendLine(m_groupColor);
            stb.AppendLine(m_groupId.ToString());
            return stb.ToString();
        }

        private string m_groupColor;
        private string m_groupName;
        private Guid m_groupId;
        private bool m_isDefaultGroup;

    }
}
