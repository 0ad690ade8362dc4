/*
 * A wizard page that reports a failure, logs its cause and detail text when it loads, and passes
 * its button clicks to the host as events. The back, next and start-over buttons each raise one
 * event: Back, Next or Restart. The host subscribes to those events and decides where the wizard
 * goes, and the control keeps no state of its own. A separate button sends a trouble ticket for
 * the window that holds the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Windows;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;

namespace HQTools.Displays
{
    /// <summary>
    /// A failure display that shows what the failure was ane the steps to take to finix it.
    /// </summary>
    public partial class FailureDisplay : UserControl
    {

        public event EventHandler<EventArgs> Back;

        public event EventHandler<EventArgs> Next;

        public event EventHandler<EventArgs> Restart;

        public FailureDisplay()
        {
            InitializeComponent();
        }

        #region Event Handlers
        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            onBack();
        }

        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            onNext();
        }

        private void button_startover_Click(object sender, RoutedEventArgs e)
        {
            onRestart();
        }

        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed between
        /// the check and the call cannot leave a null to invoke; onNext and onRestart follow the
        /// same pattern.
        /// </summary>
        private void onBack()
        {
            EventHandler<EventArgs> evt = Back;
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

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ClassLogger logger = new ClassLogger(LoggingLibrary.PRODUCTION, "FailureDisplay");
            logger.CreateLogEntry(ErrorSeverity.Normal, "UserControl_Loaded", "Showing FailureDisplay wizard page");
            // Logs whatever text tbCause and tbDetails hold when Loaded fires, so the values must
            // already be set by then to appear in the log.
            logger.CreateLogEntry(ErrorSeverity.Normal, "UserControl_Loaded", string.Format("Cause Text is {0}. Driver Detail Text is {1}.", tbCause.Text, tbDetails.Text));
        }

        private void button_submitBugReport_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow finds the window that holds this control, and the category passed
            // is fixed to this display.
            TicketSupport.SendTroubleTicket(Window.GetWindow(this), TroubleShootingCategory.LoadFailureDisplay);
        }
    }
}
