/*
 * Shows a live feed from one capture device, found by exact name, with no format controls. Loading
 * hosts a new capture control and powers it on, and unloading disposes it. The buttons only raise
 * Back, Next or Restart for the host wizard.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Hardware;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.MediaPlayer.Controls;
using TaldaVo.ConnectLink.Common.Locale;
using static TaldaVo.ConnectLink.Common.Utilities;
using ConnectLink.Windows;
using TaldaVo.Common;

namespace HQTools.Displays
{
    /// <summary>
    /// Interaction logic for BlueVideo.xaml
    /// </summary>
    public partial class BlueVideo : UserControl
    {
        /// <summary>
        /// Null when no device matched or after Dispose.
        /// </summary>
        private D3dVideoCaptureControl m_cameraControl = null;

        public event EventHandler<EventArgs> Back;
        public event EventHandler<EventArgs> Next;
        public event EventHandler<EventArgs> Restart;

        public BlueVideo()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            var logger = new ClassLogger( LoggingLibrary.Tablet, "BlueVideo" );
            logger.CreateLogEntry( ErrorSeverity.Attention, "UserControl_Loaded", "Showing Blue Video wizard page", string.Empty );
            
            var currenctDisplayMode = SystemData.Preferences.MediaDisplayMode;

            // With no device list the method returns before touching the content area, so whatever
            // the XAML placed there stays.
            if ( HardwareManager.Instance.VideoCaptureDevices == null )
                return;

            // Case-sensitive name match; the first match wins.
            var cameraDevice = HardwareManager.Instance.VideoCaptureDevices.FirstOrDefault(captureDevice => captureDevice.Name == "LT1000 Video Camera");
            if ( cameraDevice != null )
            {
                m_cameraControl = new D3dVideoCaptureControl
                {
                    VideoCaptureDevice = cameraDevice,
                    VideoDisplayMode = currenctDisplayMode
                };
            }

            // Set even when null, leaving the area empty if no device matched.
            content.Content = m_cameraControl;
            if ( m_cameraControl != null )
                m_cameraControl.PowerOn();
        }

        private void UserControl_Unloaded( object sender, RoutedEventArgs e )
        {
            Dispose();
        }

        #region IDisposable
        public void Dispose()
        {
            // Nulling the field below makes later calls return here; the host is cleared before
            // the control is disposed.
            if ( m_cameraControl == null )
                return;
            
            content.Content = null;
            m_cameraControl.Dispose();
            m_cameraControl = null;
        }
        #endregion

        private void button_submitBugReport_Click( object sender, RoutedEventArgs e )
        {
            // Passes the owning window, found with Window.GetWindow, and the BlackVideoIssue
            // category to TicketSupport.SendTroubleTicket.
            TicketSupport.SendTroubleTicket( Window.GetWindow( this ), TroubleShootingCategory.BlackVideoIssue );
        }

        #region Private Methods
        private void onBack()
        {
            // Each raiser does nothing when no handler is attached and sends this page as sender.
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

        private void button_startover_Click( object sender, RoutedEventArgs e )
        {
            onRestart();
        }

        private void button_videoOkay_Click( object sender, RoutedEventArgs e )
        {
            // Logs, then advances exactly as the next button does.
            var logger = new ClassLogger( LoggingLibrary.Tablet, "BlueVideo" );
            logger.CreateLogEntry( ErrorSeverity.Attention, "button_videoOkay_Click", "User selected video ok", string.Empty );

            onNext();
        }
        #endregion
    }
}
