/*
 * Drives a WPF wizard step with back, next and start-over buttons, a checkbox, and a progress text
 * and bar. Button clicks go through private methods that set the progress panel's visibility and
 * whether navigation is enabled, then raise Back, Next or Restart. Next passes the checkbox state
 * in a DBResetEventArgs. When the box is checked, Next also shows progress and disables
 * navigation; Back and Restart hide progress and enable navigation again. SetProgress may be
 * called from any thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace HQTools.Displays
{
    public partial class DBResetStepDisplay : UserControl, System.Windows.Markup.IComponentConnector
    {
        public event EventHandler<EventArgs> Back;
        public event EventHandler<EventArgs> Next;
        public event EventHandler<EventArgs> Restart;
        public virtual event EventHandler<EventArgs> LoadError;
        public virtual event EventHandler<EventArgs> Finish;
        public virtual event EventHandler<EventArgs> DisplayChanged;
        public DBResetStepDisplay()
        {
            this.InitializeComponent();
            // Pointing DataContext at the control itself lets its XAML bindings resolve against
            // this control's own members.
            this.DataContext = this;
            borderNav.IsEnabled = true;
        }

        public void SetProgress(int count, int total)
        {
            // Off the UI thread, the same call is queued on the dispatcher and this one returns at
            // once, because the controls may only be changed on their own thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => { this.SetProgress(count, total); }));
                return;
            }
            tbProgress.Text = string.Format(TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Trouble_DBResetProgress"), count, total);
            // Ratio of completed to total jobs scaled to the bar's 0 to 100 range, e.g. 3 of 12
            // gives 25. A zero total shows an empty bar, since the ratio would be NaN or infinity,
            // which the bar rejects.
            progressJobs.Value = total != 0 ? count * 100.0 / total : 0;
        }

        #region Event Handlers

        private void onBack()
        {
            spProgress.Visibility = Visibility.Collapsed;
            borderNav.IsEnabled = true;
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null call.
            var EventHandler = Back;
            if (EventHandler != null)
                EventHandler(this, EventArgs.Empty);
        }

        private void onNext()
        {
            // Only a checked box shows progress and disables navigation; an unchecked or
            // indeterminate box leaves the view as it is.
            if (cbSyncContacts.IsChecked != null && cbSyncContacts.IsChecked == true)
            {
                spProgress.Visibility = Visibility.Visible;
                borderNav.IsEnabled = false;
            }

            var EventHandler = Next;
            if (EventHandler != null)
                EventHandler(this, new DBResetEventArgs() { SyncContacts = (cbSyncContacts != null && cbSyncContacts.IsChecked.HasValue) ? cbSyncContacts.IsChecked.Value : false });
        }

        private void onRestart()
        {
            spProgress.Visibility = Visibility.Collapsed;
            borderNav.IsEnabled = true;
            var EventHandler = Restart;
            if (EventHandler != null)
                EventHandler(this, EventArgs.Empty);
        }

        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            onNext();
        }

        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            onBack();
        }

        private void button_startover_Click(object sender, RoutedEventArgs e)
        {
            onRestart();
        }
        #endregion // Event Handlers
    }

    public class DBResetEventArgs : EventArgs
    {
        public bool SyncContacts { get; set; }
    }
}
