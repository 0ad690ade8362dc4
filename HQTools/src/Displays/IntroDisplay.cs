/*
 * The first wizard page: it shows welcome and description text and lets the user continue only
 * while HQ is reported as not running. Both strings are stored at construction, with null turned
 * into empty, and copied into the text blocks on Loaded. SetHqRunningDisplay switches between a
 * warning state and a ready state and enables or disables the Next button. That button's click is
 * passed on through the Next event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.Common;

namespace HQTools.Displays
{
    /// <summary>
    /// Interaction logic for IntroDisplay.xaml
    /// </summary>
    public partial class IntroDisplay : UserControl
    {
        public string WelcomeMsg;
        public string DescriptionMsg;

        /// <summary>
        /// default constructor not allowed
        /// </summary>
        private IntroDisplay()
        {
        }

        public IntroDisplay(string welcomeMsg, string descriptionMsg)
        {
            WelcomeMsg = welcomeMsg ?? string.Empty;
            DescriptionMsg = descriptionMsg ?? string.Empty;

            InitializeComponent();
        }

        public event EventHandler<EventArgs> Next;

        delegate void boolParamDelegate(bool param);

        /// <summary>
        /// When called from a non-UI thread, this queues itself on the control's dispatcher with
        /// BeginInvoke and returns at once, so the visibility changes happen later on the UI
        /// thread.
        /// </summary>
        public void SetHqRunningDisplay(bool hqIsRunning)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new boolParamDelegate(SetHqRunningDisplay), hqIsRunning);
                return;
            }

            if (hqIsRunning)
            {
                tbWarning.Visibility = Visibility.Visible;
                imgWarning.Visibility = Visibility.Visible;
                tbReady.Visibility = Visibility.Collapsed;
                btnNext.IsEnabled = false;
            }
            else
            {
                tbWarning.Visibility = Visibility.Collapsed;
                imgWarning.Visibility = Visibility.Collapsed;
                tbReady.Visibility = Visibility.Visible;
                btnNext.IsEnabled = true;
            }
        }

        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            var handler = Next;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The public fields are read only here, so changing them after the page has loaded
            // does not update the shown text.
            txtWelcome.Text = WelcomeMsg;
            txtDescription.Text = DescriptionMsg;
        }
    }
}
