/*
 * A contact manager window that hides instead of closing unless a forced close was requested, so
 * the same instance and its selection can be shown again. SelectedContact reads through to the
 * contactsSetup control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using TaldaVo.ConnectLink.Common.Jobs;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for ContactManager.xaml
    /// </summary>
    public partial class ContactManager : Window
    {
        public Contact SelectedContact { get { return this.contactsSetup.SelectedContact; } }

        /// <summary>
        /// When false, every close request is turned into Hide.
        /// </summary>
        private bool forceClose = false;

        public ContactManager()
        {
            InitializeComponent();
        }

        public ContactManager(bool forceCloseOnDismiss)
        {
            this.forceClose = forceCloseOnDismiss;
            InitializeComponent();
        }

        public void SetTab(string selectTab)
        {
            contactsSetup.SetTab(selectTab);
        }

        /// <summary>
        /// Setting the flag before Close lets OnClosing allow the close.
        /// </summary>
        public void ForceClose()
        {
            this.forceClose = true;
            this.Close();
        }

        private void OnHide()
        {
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!this.forceClose)
            {
                // Cancelling and hiding keeps the window and its contact state alive for the next
                // Show.
                e.Cancel = true;
                OnHide();
            }

            base.OnClosing(e);
        }
    }
}
