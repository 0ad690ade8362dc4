/*
 * A window that hosts a CaptureVideoAdjustmentsControl supplied by the caller and reports its OK,
 * Cancel and settings buttons as events. It never closes itself; whoever handles the events
 * decides what happens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.MediaPlayer.Controls;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for CaptureAdjustWindow.xaml
    /// </summary>
    public partial class CaptureAdjustWindow : Window
    {
        public CaptureAdjustWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with EventArgs.Empty; with no subscriber a click does nothing.
        /// </summary>
        public event EventHandler<System.EventArgs> OkClicked;
        public event EventHandler<System.EventArgs> CancelClicked;
        public event EventHandler<System.EventArgs> ShowSettings;

        private void button_okay_Click(object sender, RoutedEventArgs e)
        {
            OkClicked?.Invoke(this, EventArgs.Empty);
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            CancelClicked?.Invoke(this, EventArgs.Empty);
        }

        public void SetCaptureAdjustControl(CaptureVideoAdjustmentsControl control)
        {
            this.content.Content = control;
        }

        /// <summary>
        /// Returns the control placed by SetCaptureAdjustControl, or null before one is set; the
        /// direct cast throws if the content is any other type.
        /// </summary>
        public CaptureVideoAdjustmentsControl AdjustmentControl
        {
            get
            {
                if (this.content.Content != null)
                {
                    return (CaptureVideoAdjustmentsControl)this.content.Content;
                }
                else
                {
                    return null;
                }
            }
        }

        private void button_settings_Click(object sender, RoutedEventArgs e)
        {
            ShowSettings?.Invoke(this, EventArgs.Empty);
        }
    }
}
