/*
 * An About window that binds to its own properties to show the application version, the serial
 * number, the executable's last write time and a list of third-party project acknowledgements. The
 * list is an ObservableCollection filled after InitializeComponent, so bound controls pick up the
 * entries through change notifications. Back only closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.IO;
using System.Collections.ObjectModel;
using TaldaVo.ConnectLink.Common;


namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for AppAbout.xaml
    /// </summary>
    public partial class AppAbout : Window
    {
        /// <summary>
        /// A read-only record of one acknowledged project, with getter-only properties so XAML
        /// bindings can read the name, home, description, usage and license.
        /// </summary>
        public class ProjectAknowledgement
        {
            private string mProjectName;
            private string mProjectHome;
            private string mProjectDescription;
            private string mProjectUsage;
            private string mProjectLicense;

            public ProjectAknowledgement(string projectName, string projectHome, string projectDescription, string projectUsage, string projectLicense)
            {
                mProjectName = projectName;
                mProjectHome = projectHome;
                mProjectDescription = projectDescription;
                mProjectUsage = projectUsage;
                mProjectLicense = projectLicense;
            }

            public string ProjectName { get { return mProjectName; } }
            public string ProjectHome { get { return mProjectHome; } }
            public string ProjectDescription { get { return mProjectDescription; } }
            public string ProjectUsage { get { return mProjectUsage; } }
            public string ProjectLicense { get { return mProjectLicense; } }
        }


        /// <summary>
        /// Created with the window, so ProjectAknowledgements is never null, even while bindings
        /// first resolve.
        /// </summary>
        private ObservableCollection<ProjectAknowledgement> mProjectAknowledgements = new ObservableCollection<ProjectAknowledgement>();

        public AppAbout()
        {
            // DataContext is set before InitializeComponent, so bindings declared in XAML resolve
            // against this window from the start.
            DataContext = this;
            InitializeComponent();
            // The argument order is name, home, description, usage, license, and an empty string
            // marks a project with no usage text.
            mProjectAknowledgements.Add(new ProjectAknowledgement("ffmpeg", "http://ffmpeg.org/", "Video Manipulation", "", "LGPL"));
            mProjectAknowledgements.Add(new ProjectAknowledgement("Mkisofs", "http://freshmeat.net.projects/mkisofs", "Make ISO Filesystem", "Disk image Generation", "GPL"));
            mProjectAknowledgements.Add(new ProjectAknowledgement("#ziplib", "http://www.icsharpcode.net/OpenSource/SharpZipLib/", "Compression Library", "", "GPL"));
            mProjectAknowledgements.Add(new ProjectAknowledgement("DirectShowLib", "http://www.directshownet.sourceforge.net", "DirectShow P/Invoke", "", "LGPL"));
            mProjectAknowledgements.Add(new ProjectAknowledgement("OpenCV", "http://sourceforge.net/projects/opencv", "(c) Intel 2000-2001", "Open Computer Vision Library", "BSD"));
            mProjectAknowledgements.Add(new ProjectAknowledgement("WPFToolkit", "http://wpf.codeplex.com", "WPF Toolkit", "", "Ms-PL"));
            mProjectAknowledgements.Add(new ProjectAknowledgement("DVDAuthor, SpuMux", "http://dvdauthor.sourceforge.net/", "DVD Authoring", "", "GPL"));
            mProjectAknowledgements.Add(new ProjectAknowledgement("Json.NET", "http://james.newtonking.com/json", "JSON Serialization", "", "MIT")); 

        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }



        /// <summary>
        /// Version.ToString gives the full four-part major.minor.build.revision form of the entry
        /// assembly version.
        /// </summary>
        public string AppVersion { get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); } }
        public string SerialNumber { get { return Utilities.SystemData.SerialNumber.Serial; } }
        /// <summary>
        /// Despite its name, this is the last write time of the entry executable, formatted with
        /// the current culture.
        /// </summary>
        public string DeployVersion
        {
            get
            {
                try
                {
                    DateTime deployTime = File.GetLastWriteTime(Assembly.GetEntryAssembly().Location);
                    return deployTime.ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns the same collection instance every time, so bindings keep tracking later
        /// additions.
        /// </summary>
        public ObservableCollection<ProjectAknowledgement> ProjectAknowledgements { get { return mProjectAknowledgements; } }
    }

}
