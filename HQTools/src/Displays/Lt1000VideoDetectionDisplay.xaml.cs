/*
 * A wizard page that looks for the LT1000 camera among the detected capture devices when it loads
 * and shows that camera's video in a D3dVideoCaptureControl. The user's choice of black, blue or
 * good video becomes a BlackVideo, BlueVideo or Next event for the host, after a log entry. An
 * exception during loading, or an empty device list, is reported through the Lt1000CameraCrash
 * event and is not rethrown. The camera control is created in Loaded and released in Unloaded
 * through Dispose, so the field holds a control only while the page is shown.
 */
using ConnectLink.Hardware;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Hardware;
using static TaldaVo.ConnectLink.Common.Utilities;
using TaldaVo.ConnectLink.MediaPlayer.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace HQTools.Displays
{
    /// <summary>
    /// This display is used at the end of the LT1000 Pre Flight to let the user choose if the video is displaying 
    /// the black video, the blue video, or the real video coming from the camera.
    /// </summary>
    public partial class Lt1000VideoDetectionDisplay : UserControl, IDisposable
    {
        /// <summary>
        /// Set in UserControl_Loaded only when a device with the exact LT1000 name is found; it is
        /// null before the page loads and after Dispose.
        /// </summary>
        private D3dVideoCaptureControl m_cameraControl = null;

        public event EventHandler<EventArgs> Back;

        public event EventHandler<EventArgs> Next;

        public event EventHandler<EventArgs> BlueVideo;

        public event EventHandler<EventArgs> BlackVideo;

        public event EventHandler<EventArgs> Lt1000CameraCrash;

        public event EventHandler<EventArgs> Restart;

        public Lt1000VideoDetectionDisplay()
        {
            InitializeComponent();
        }

        #region Event Handlers
        /// <summary>
        /// The control is taken out of the content presenter before it is disposed, so the page no
        /// longer shows a disposed control. Setting the field to null means a second call, from
        /// Unloaded or from a direct Dispose, does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_cameraControl != null)
            {
                content.Content = null;
                m_cameraControl.Dispose();
                m_cameraControl = null;
            }
        }

        private void onBack()
        {
            EventHandler<EventArgs> evt = Back;
            if (evt != null)
                evt(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised from three places: an empty device list, any exception caught in
        /// UserControl_Loaded, and the developer simulate button.
        /// </summary>
        private void onLt1000CameraCrash()
        {
            var evt = Lt1000CameraCrash;
            if (evt != null)
            {
                evt(this, EventArgs.Empty);
            }
        }

        private void onBlackVideo()
        {
            EventHandler<EventArgs> evt = this.BlackVideo;
            if (evt != null)
                evt(this, EventArgs.Empty);
        }

        private void onBlueVideo()
        {
            EventHandler<EventArgs> evt = this.BlueVideo;
            if (evt != null)
                evt(this, EventArgs.Empty);
        }

        private void onNext()
        {
            EventHandler<EventArgs> evt = Next;
            if (evt != null)
                evt(this, EventArgs.Empty);
        }

        private void onRestart()
        {
            EventHandler<EventArgs> evt = Restart;
            if (evt != null)
                evt(this, EventArgs.Empty);
        }
        #endregion
        #region Control Events
        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            onBack();
        }

        private void button_blackVideo_Click(object sender, RoutedEventArgs e)
        {
            // The choice is logged before the event is raised, so the log entry is written before
            // any handler acts on it.
            new ClassLogger(LoggingLibrary.PRODUCTION, "Lt1000VideoDetectionDisplay").CreateLogEntry(ErrorSeverity.Normal, "button_videoOkay_Click", "User selected black video");
            onBlackVideo();
        }

        private void button_blueVideo_Click(object sender, RoutedEventArgs e)
        {
            new ClassLogger(LoggingLibrary.PRODUCTION, "Lt1000VideoDetectionDisplay").CreateLogEntry(ErrorSeverity.Normal, "button_blueVideo_Click", "User selected blue video");
            onBlueVideo();
        }

        private void button_videoOkay_Click(object sender, RoutedEventArgs e)
        {
            new ClassLogger(LoggingLibrary.PRODUCTION, "Lt1000VideoDetectionDisplay").CreateLogEntry(ErrorSeverity.Normal, "button_blueVideo_Click", "User selected video ok");
            onNext();
        }

        private void button_startover_Click(object sender, RoutedEventArgs e)
        {
            onRestart();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                new ClassLogger(LoggingLibrary.PRODUCTION, "Lt1000VideoDetectionDisplay").CreateLogEntry(ErrorSeverity.Normal, "UserControl_Loaded", "Showing Lt1000VideoDetectionDisplay wizard page");
                // This preference becomes the VideoDisplayMode of the capture control created
                // below.
                MediaDisplayMode displayMode = SystemData.Preferences.MediaDisplayMode;
                // Detection runs before the list is read, so the checks below use the result of
                // this scan.
                HardwareManager.Instance.DetectVideoCaptureDevices();
                // A null list skips both the crash event and the camera setup, so the page shows
                // no video and raises nothing.
                if (HardwareManager.Instance.VideoCaptureDevices != null)
                {
                    VideoCaptureDevice captureDevice = null;

                    // With no capture devices at all there is no video to judge, so the host gets
                    // the crash event.
                    if (HardwareManager.Instance.VideoCaptureDevices.Count == 0)
                    {
                        onLt1000CameraCrash();
                    }
                    else
                    {
                        // Takes the first device whose name matches exactly; all other capture
                        // devices are ignored.
                        foreach (VideoCaptureDevice vcd in HardwareManager.Instance.VideoCaptureDevices)
                        {
                            if (vcd.Name == "LT1000 Video Camera")
                            {
                                captureDevice = vcd;
                                break;
                            }
                        }

                        if (captureDevice != null)
                        {
                            m_cameraControl = new D3dVideoCaptureControl()
                            {
                                VideoCaptureDevice = captureDevice,
                                VideoDisplayMode = displayMode
                            };
                        }

                        // The control is placed in the page's content before PowerOn is called.
                        content.Content = m_cameraControl;

                        m_cameraControl.PowerOn();
                    }
                }
                // The simulate button is made visible only here, when developer features are
                // allowed. It raises the crash event directly, so the crash path can be tested
                // without a failing camera.
                if (SystemData.IsAllowedDeveloperFeatures())
                {
                    btnSimilateBrokenDriver.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and then turned into the crash event, so the host
                // handles every load failure through one event.
                new ClassLogger(LoggingLibrary.PRODUCTION, "Lt1000VideoDetectionDisplay").CreateLogEntry(ex, "UserControl_Loaded", "Caught exception on LT100VideoDetectionDisplay");
                onLt1000CameraCrash();
            }
        }

        private void button_similateBrokenDriver_Click(object sender, RoutedEventArgs e)
        {
            onLt1000CameraCrash();
        }

        /// <summary>
        /// The camera is released each time the page leaves the tree; a later Loaded builds a new
        /// control.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }
        #endregion
    }
}
