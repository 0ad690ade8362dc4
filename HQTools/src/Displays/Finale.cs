/*
 * A wizard page that shows a closing message and reports the user's choice through events. The
 * message given to the constructor is kept until the control's Loaded handler copies it into
 * tbMessage. Each of the three buttons raises its own event (Back, Finish or Restart), with this
 * control as sender and empty arguments.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.Common;

namespace HQTools.Displays
{
    /// <summary>
    /// Interaction logic for Finale.xaml
    /// </summary>
    public partial class Finale : UserControl
    {
        private string m_finaleMsg;
        
        /// <summary>
        /// Being private, this leaves the message-taking constructor as the only one callable from
        /// outside; note that it does not call InitializeComponent.
        /// </summary>
        private Finale()
        {
        }

        public Finale(string msg)
        {
            InitializeComponent();
            m_finaleMsg = msg;
        }

        #region Events

        public event EventHandler<EventArgs> Back;

        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            onBack();
        }

        public event EventHandler<EventArgs> Finish;

        private void button_finish_Click(object sender, RoutedEventArgs e)
        {
            onFinish();
        }

        public event EventHandler<EventArgs> Restart;

        private void button_startover_Click(object sender, RoutedEventArgs e)
        {
            onRestart();
        }

        #endregion // Events

        #region Event Handlers

        private void onBack()
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null reference; onFinish and onRestart use the
            // same pattern.
            var handler = Back;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void onFinish()
        {
            var handler = Finish;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void onRestart()
        {
            var handler = Restart;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion // Event Handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            new ClassLogger(TaldaVo.Common.LoggingLibrary.ALLLOGGING, "Finale")
                .CreateLogEntry(ErrorSeverity.Informational, "UserControl_Loaded", "Showing Finale wizard page", "");
            tbMessage.Text = m_finaleMsg;
        }
    }
}
