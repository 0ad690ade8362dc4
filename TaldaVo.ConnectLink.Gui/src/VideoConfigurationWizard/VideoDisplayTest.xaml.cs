/*
 * Runs a WPF window for checking video display. When the window loads, it builds a media control
 * that loops a sample AVI file from a VideoTools folder next to the executing assembly. When the
 * window unloads, it detaches, stops and disposes that control. Two buttons switch between a video
 * panel and a black panel. The first switch to the black panel looks up the first display adapter
 * and shows its name, version and date. If the adapter name matches a known vendor key, a
 * hyperlink is filled that opens the vendor's driver page, with an alert showing the address if
 * the browser cannot be launched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Navigation;

using TaldaVo.ConnectLink.MediaPlayer.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.ConnectLink.Gui.Windows;

namespace TaldaVo.ConnectLink.Gui.VideoConfigurationWizard
{
    /// <summary>
    /// Interaction logic for VideoDisplayTest.xaml
    /// </summary>
    public partial class VideoDisplayTest : Window
    {
        private DualModeMediaControl m_mediaPlayer;

        private String m_videoPath;
        private DriverData m_videoDriver;

        public VideoDisplayTest()
        {
            InitializeComponent();

            // The sample path comes from the assembly's folder rather than the working directory,
            // so the file resolves the same way however the process was started.
            String currentDirectory = Assembly.GetExecutingAssembly().Location;
            currentDirectory = Path.GetDirectoryName(currentDirectory);

            m_videoPath = currentDirectory + @"\VideoTools\mjpeg_alaw.avi";
        }


        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The control is created when the window loads, but Loop and Source are only set in
            // its own Loaded handler, after it has been placed in content and loaded.
            m_mediaPlayer = new DualModeMediaControl { LoadedBehavior = MediaState.Play, VideoDisplayMode = MediaDisplayMode.MatchAspectRatio, OperationMode = DualModeMediaControl.DisplayOperationMode.Both };
            m_mediaPlayer.Loaded += mediaPlayer_Loaded;
            content.Content = m_mediaPlayer;
        }

        void mediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            m_mediaPlayer.Loop = true;
            m_mediaPlayer.Source = new System.Uri(m_videoPath);
        }

        void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // The null check makes an unload before Window_Loaded, or a repeated unload, do
            // nothing.
            if (m_mediaPlayer != null)
            {
                content.Content = null;

                // The Loaded handler is removed before disposal so that a later load of this
                // control cannot assign a Source to a disposed player.
                m_mediaPlayer.Loaded -= mediaPlayer_Loaded;
                m_mediaPlayer.Stop();
                m_mediaPlayer.Source = null;
                m_mediaPlayer.Dispose();
                m_mediaPlayer = null;
            }
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button_video_Click(object sender, RoutedEventArgs e)
        {
            text_video.Visibility = Visibility.Visible;
            grid_blackWindow.Visibility = Visibility.Collapsed;
        }

        private void button_black_Click(object sender, RoutedEventArgs e)
        {
            // After the first lookup, m_videoDriver is never null again, because it holds either a
            // real adapter or the placeholder, so later clicks skip the lookup.
            if (m_videoDriver == null)
                getVideoDriver();

            text_video.Visibility = Visibility.Collapsed;
            grid_blackWindow.Visibility = Visibility.Visible;
        }

        private void getVideoDriver()
        {
            ReadOnlyCollection<DriverData> drivers = Utilities.GetVideoDisplayAdapters();

            if (drivers != null && drivers.Count > 0)
            {
                // When several adapters are reported, only the first one is shown.
                m_videoDriver = drivers[0];

                label_driverVersion.Content = m_videoDriver.DriverVersion;
                label_driverDate.Content = m_videoDriver.DriverDate;

                getDriverSite(m_videoDriver);
            }
            else
            {
                // With no adapters, only the name label is set; the version and date labels and
                // the hyperlink are left as they were.
                m_videoDriver = new DriverData { Name = "unknown" };
            }

            label_driverName.Content = m_videoDriver.Name;
        }

        private void getDriverSite(DriverData driver)
        {
            text_link.Inlines.Clear();

            // The match lowercases the name and tests the keys in order, so the first match wins.
            // The last two keys end with a space, so they only match when more text follows them
            // in the name.
            if (driver.Name.ToLowerInvariant().Contains("nvidia"))
            {
                text_link.NavigateUri = new System.Uri(@"http://www.nvidia.com/Download/index.aspx");
                text_link.RequestNavigate += textLink_requestNavigate;
                text_link.Inlines.Add("Nvidia driver downloads");
            }
            else if (driver.Name.ToLowerInvariant().Contains("matrox"))
            {
                text_link.NavigateUri = new System.Uri(@"http://www.matrox.com/graphics/en/support/drivers/");
                text_link.RequestNavigate += textLink_requestNavigate;
                text_link.Inlines.Add("Matrox driver downloads");
            }
            else if (driver.Name.ToLowerInvariant().Contains("intel"))
            {
                text_link.NavigateUri = new System.Uri(@"http://downloadcenter.intel.com/Default.aspx");
                text_link.RequestNavigate += textLink_requestNavigate;
                text_link.Inlines.Add("Intel driver downloads");
            }
            else if (driver.Name.ToLowerInvariant().Contains("via "))
            {
                text_link.NavigateUri = new System.Uri(@"http://www.via.com.tw/en/support/drivers.jsp");
                text_link.RequestNavigate += textLink_requestNavigate;
                text_link.Inlines.Add("Via driver downloads");
            }
            else if (driver.Name.ToLowerInvariant().Contains("ati "))
            {
                text_link.NavigateUri = new System.Uri(@"http://support.amd.com/us/gpudownload/Pages/index.aspx");
                text_link.RequestNavigate += textLink_requestNavigate;
                text_link.Inlines.Add("ATI driver downloads");
            }
            else
            {
                // For an unmatched vendor, the Inlines were already cleared, so the hyperlink
                // shows no text and has no navigation handler.
                text_link.RequestNavigate -= textLink_requestNavigate;
            }
        }

        private void textLink_requestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Hyperlink text = (Hyperlink)sender;
            launchUrl(text.NavigateUri.AbsoluteUri);
        }

        private void launchUrl(String url)
        {
            try
            {
                // Any failure to start the URL is traced and reported in an alert that gives the
                // address, so the user can open it by hand.
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);

                Alert.ShowMessage(System.Windows.Window.GetWindow(this), "Error", "Could not launch browser window. Please visit: " + url);
            }
        }
    }
}
