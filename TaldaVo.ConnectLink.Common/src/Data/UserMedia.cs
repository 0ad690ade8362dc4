/*
 * Holds a media reference, a source file path and display name, for one of three kinds, defaulting
 * to a bundled image copied from the executable's folder into a storage directory on first use.
 * Setting Source derives Name from the file name and raises change notifications. Instances
 * persist through binary serialization with versioned keys and through a database property-pair
 * interface keyed "UserMediaSource". Both load paths fall back to the menu default image when the
 * stored file no longer exists. IsDefaultMedia lets callers recognise any of the three default
 * locations.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Database;

namespace TaldaVo.ConnectLink.Common.Data
{
    [Serializable]
    public class UserMedia : INotifyPropertyChanged, ISerializable, IDatabaseSerializable
	{
	    public enum Type
	    {
            MenuVideo,
            IntroVideo,
            Logo
	    }

        private const int VERSION = 101;

        /// <summary>
        /// These targets are computed once per process when the type initialises, so IsDefaultMedia
        /// compares against fixed paths.
        /// </summary>
        private static string m_defaultImage = Path.Combine(Utilities.GetMediaStoragePath(), "menubkg.jpg");
        private static string m_defaultIntroImage = Path.Combine(Utilities.GetMediaStoragePath(), "dvdintro.jpg");
        private static string m_defaultLogoImage = Path.Combine(Utilities.GetReportMediaStoragePath(), "report_title_bg_large.png");


        private string m_name;
        private string m_source;


        public UserMedia()
        {
            // Parameterless construction always behaves as a menu video.
            SetDefaults(Type.MenuVideo);
        }

        public UserMedia(Type type)
        {
            SetDefaults(type);
        }

        public void SetDefaults(Type type)
        {
            // An enum value outside the three cases leaves Source untouched, but Name is still
            // cleared.
            if (type == Type.MenuVideo)
            {
                Source = CopyDefaultImage();
            }
            else if(type == Type.IntroVideo)
            {
                Source = CopyDefaultIntroImage();
            }
            else if (type == Type.Logo)
            {
                Source = CopyDefaultLogoImage();
            }

            // This runs after Source has set Name to the image's file name, so default media ends
            // up with an empty Name.
            Name = string.Empty;
        }

        private static string CopyDefaultImage()
        {
            // A null directory means no executable location is known; the target path is returned
            // without copying, so it may not exist on disk.
            string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (executingDir == null)
            {
                return m_defaultImage;
            }

            string defaultPath = Path.Combine(Path.Combine(executingDir, @"VideoTools"), @"menubkg.jpg");
            // The copy happens only once. File.Copy throws if the bundled file under VideoTools is
            // missing, and this exception reaches the constructor or loader that called in.
            if (!File.Exists(m_defaultImage))
            {
                File.Copy(defaultPath, m_defaultImage);
            }

            return m_defaultImage;
        }

        private static string CopyDefaultIntroImage()
        {
            string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (executingDir == null)
            {
                return m_defaultIntroImage;
            }

            string defaultPath = Path.Combine(Path.Combine(executingDir, @"VideoTools"), @"dvdintro.jpg");
            if (!File.Exists(m_defaultIntroImage))
            {
                File.Copy(defaultPath, m_defaultIntroImage);
            }

            return m_defaultIntroImage;
        }

        private static string CopyDefaultLogoImage()
        {
            string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (executingDir == null)
            {
                return m_defaultLogoImage;
            }

            // Unlike the two video defaults, the logo comes from the Images folder and is stored
            // in the report media directory.
            string defaultPath = Path.Combine(Path.Combine(executingDir, @"Images"), @"report_title_bg_large.png");
            if (!File.Exists(m_defaultLogoImage))
            {
                File.Copy(defaultPath, m_defaultLogoImage);
            }

            return m_defaultLogoImage;
        }

		public string Source
		{
			get { return m_source; }
			set
			{
                // Assigning the same path is a no-op, so no notification and no Name change.
                if (m_source == value)
                {
                    return;
                }
			    m_source = value;
                // A null source leaves Name at its previous value.
                if (m_source != null)
                {
                    Name = Path.GetFileName(m_source);
                }
				OnPropertyChanged( "Source" );
			}
		}

        public string Name
        {
            get { return m_name; }
            set
            {
                if (m_name == value)
                {
                    return;
                }

                m_name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Deserialization constructor. The stored name is read first but is overwritten by the
        /// Source setter below, so after loading, Name always matches the source's file name.
        /// </summary>
        public UserMedia( SerializationInfo info, StreamingContext ctxt )
		{
			int version = info.GetInt32( "UserMediaVersion" );
            m_name = (string)info.GetValue("UserMediaName", typeof(string));
            string source = (string)info.GetValue("UserMediaSource", typeof(string));

            // File.Exists returns false for null or empty paths, so a missing entry also falls
            // back to the menu image, even for intro or logo media.
            if (!File.Exists(source)) // Bug fix for older connect link files.
            {
                Source = CopyDefaultImage();
            }
            else
            {
                Source = source;
            }
		}

		public void GetObjectData( SerializationInfo info, StreamingContext ctxt )
		{
			// Keys must match those read by the deserialization constructor; renaming either side
			// breaks loading of saved files.
			info.AddValue( "UserMediaVersion", VERSION );
            info.AddValue("UserMediaName", m_name);
            info.AddValue("UserMediaSource", m_source);
		}

        /// <summary>
        /// Matching ignores case, so "C:\X\MENUBKG.JPG" counts as default if the stored path
        /// differs only in case. Empty or null input is never default.
        /// </summary>
        public static bool IsDefaultMedia(string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return false;
            }

            return (string.Equals(location, m_defaultImage, StringComparison.InvariantCultureIgnoreCase) 
                    || string.Equals(location, m_defaultIntroImage, StringComparison.InvariantCultureIgnoreCase)
                    || string.Equals(location, m_defaultLogoImage, StringComparison.InvariantCultureIgnoreCase));
        }


        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public string GroupName
        {
            // Constant group under which the database layer files this object's property pairs.
            get { return "UserMedia"; }
        }

        /// <summary>
        /// Any property name other than "UserMediaSource" is ignored. A path that no longer exists
        /// is replaced by the menu default image, as in deserialization.
        /// </summary>
        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            if (propertyName == "UserMediaSource")
            {
                Source = File.Exists(propertyValue) ? propertyValue : CopyDefaultImage();
            }
        }

        /// <summary>
        /// Only the source is persisted; Name is rebuilt from it when SetPropertyValue assigns
        /// Source.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> GetPropertyValues()
        {
            var pairs = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>(6)
            {
                new System.Collections.Generic.KeyValuePair<string, string>("UserMediaSource", m_source)
            };

            return pairs;
        }
    }
}
