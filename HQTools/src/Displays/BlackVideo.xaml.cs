/*
 * Shows a live feed from one capture device, found by exact name, so the user can judge the
 * picture, and lets the user switch that device between PAL and NTSC. Loading finds the device,
 * hosts a new capture control, powers it on and syncs the format button. Unloading disposes the
 * control, so each visit builds a fresh one. The format button's label is the page's only format
 * state: it names the format a click will switch to. Back, Next and Restart only raise events for
 * the host wizard to act on.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Hardware;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using static TaldaVo.ConnectLink.Common.Utilities;
using TaldaVo.ConnectLink.MediaPlayer.Controls;
using ConnectLink.Windows;
using TaldaVo.Common;

namespace HQTools.Displays
{
    /// <summary>
    /// Interaction logic for BlackVideo.xaml
    /// </summary>
    public partial class BlackVideo : UserControl
    {
        /// <summary>
        /// Null when no device matched or after Dispose; the format click checks it, while
        /// setupFormatButton relies on its callers to have done so.
        /// </summary>
        private D3dVideoCaptureControl m_cameraControl = null;

        /// <summary>
        /// These labels are also compared in button_setFormat_Click to pick the target format, so
        /// editing the text changes that choice too.
        /// </summary>
        private const string PAL = "Set To PAL Format";
        private const string NTSC = "Set To NTSC Format";

        /// <summary>
        /// Raised with this page as sender; the page never moves itself, so these buttons do
        /// nothing unless a host subscribes.
        /// </summary>
        public event EventHandler<EventArgs> Back;
        public event EventHandler<EventArgs> Next;
        public event EventHandler<EventArgs> Restart;

        public BlackVideo()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            var logger = new ClassLogger( LoggingLibrary.Tablet, "BlackVideo" );
            logger.CreateLogEntry( ErrorSeverity.Attention, "UserControl_Loaded", "Showing Black Video wizard page", string.Empty );

            var currenctDisplayMode = SystemData.Preferences.MediaDisplayMode;

            if ( HardwareManager.Instance.VideoCaptureDevices != null )
            {
                // Case-sensitive match on the name; the first match wins, and no match leaves
                // m_cameraControl unset.
                var cameraDevice = HardwareManager.Instance.VideoCaptureDevices.FirstOrDefault(captureDevice => captureDevice.Name == "LT1000 Video Camera");
                if ( cameraDevice != null )
                {
                    m_cameraControl = new D3dVideoCaptureControl
                                            {
                                                VideoCaptureDevice = cameraDevice,
                                                VideoDisplayMode = currenctDisplayMode
                                            };
                }

                // Assigned even when null, which leaves the content area empty if no device
                // matched.
                content.Content = m_cameraControl;
                if ( m_cameraControl != null )
                {
                    m_cameraControl.PowerOn();

                    setupFormatButton();
                }
            }
        }

        private void UserControl_Unloaded( object sender, RoutedEventArgs e )
        {
            // Releasing the camera here means a later Loaded builds a new control instead of
            // reusing this one.
            Dispose();
        }

        #region IDisposable
        public void Dispose()
        {
            if ( m_cameraControl != null )
            {
                // The host is emptied before the control is disposed, and the field is nulled so
                // repeat calls and later format clicks return at once.
                content.Content = null;
                m_cameraControl.Dispose();
                m_cameraControl = null;
            }
        }
        #endregion

        private void button_submitBugReport_Click( object sender, RoutedEventArgs e )
        {
            TicketSupport.SendTroubleTicket( Window.GetWindow( this ), TroubleShootingCategory.BlackVideoIssue );
        }

        private void button_setFormat_Click( object sender, RoutedEventArgs e )
        {
            var logger = new ClassLogger( LoggingLibrary.Tablet, "BlackVideo" );
            // Logged before the null check, so the click is recorded even with no camera.
            logger.CreateLogEntry( ErrorSeverity.Attention, "button_setFormat_Click", "User setting format to " + btnSetFormat.Content, string.Empty );

            if ( m_cameraControl == null )
                return;

            // With the control in NTSC the label reads the PAL text, so this branch stores PAL in
            // the capture settings and switches the control. Any other label, including one
            // setupFormatButton has not set yet, takes the NTSC branch.
            if ( btnSetFormat.Content.ToString() == PAL )
            {
                m_cameraControl.ClearImage();
                SystemData.CaptureSettings.CameraType = DvdTvFormat.PAL;
                m_cameraControl.SetToPAL();
            }
            else
            {
                m_cameraControl.ClearImage();
                SystemData.CaptureSettings.CameraType = DvdTvFormat.NTSC;
                m_cameraControl.SetToNTSC();
            }

            // Re-reads the format from the control so the label and text follow what it reports,
            // not the format just requested.
            setupFormatButton();
        }

        private void setupFormatButton()
        {
            // Example: Ntsc sets the label to "Set To PAL Format" and the text to NTSC. A value
            // other than Ntsc or Pal leaves both unchanged.
            switch ( m_cameraControl.CurrentVideoFormat )
            {
                case D3dVideoCaptureControl.VideoFormatType.Ntsc:
                    btnSetFormat.Content = PAL;
                    tbVideoFormat.Text = "NTSC";
                    break;
                case D3dVideoCaptureControl.VideoFormatType.Pal:
                    btnSetFormat.Content = NTSC;
                    tbVideoFormat.Text = "PAL";
                    break;
            }
        }

        private void onBack()
        {
            if ( Back != null )
                Back( this, EventArgs.Empty );
        }

        private void onNext()
        {
            if ( Next != null )
                Next( this, EventArgs.Empty );
        }

        private void onRestart()
        {
            if ( Restart != null )
                Restart( this, EventArgs.Empty );
        }

        private void button_back_Click( object sender, RoutedEventArgs e )
        {
            onBack();
        }

        private void button_next_Click( object sender, RoutedEventArgs e )
        {
            onNext();
        }

        private void button_videoOkay_Click( object sender, RoutedEventArgs e )
        {
            // Logs, then advances exactly as the next button does.
            var logger = new ClassLogger( LoggingLibrary.Tablet, "BlackVideo" );
            logger.CreateLogEntry( ErrorSeverity.Attention, "button_videoOkay_Click", "User clicked video okay", string.Empty );

            onNext();
        }

        private void button_startover_Click( object sender, RoutedEventArgs e )
        {
            onRestart();
        }
    }
}
