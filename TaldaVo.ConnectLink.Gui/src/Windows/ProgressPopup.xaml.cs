/*
 * A WPF window that shows a progress bar, a status line and a details line, with an optional
 * spinner and cancel button. Each public update method checks the dispatcher and, when called from
 * another thread, queues itself onto the window's thread with BeginInvoke and returns at once, so
 * worker threads can drive it and the update runs later, in queue order. CancelButtonClicked fires
 * on a cancel click and also when the window closes by any route other than the Close method
 * declared here; closedByCode tells the two apart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Gui.Controls;

namespace TaldaVo.ConnectLink.Gui.Windows
    {
    /// <summary>
    /// used as more of a wait-progress bar 
    /// then it is a true progress bar
    /// </summary>
    public partial class ProgressPopup : Window
        {
        /// <summary>
        /// Registered under the name ProgressPopupPct with a default of 0; only the private setter
        /// below writes it, alongside progressBar.Value.
        /// </summary>
        public static readonly DependencyProperty ProgressPctProperty =
            DependencyProperty.Register("ProgressPopupPct",
                                        typeof(int), typeof(ProgressPopup), new UIPropertyMetadata(0));

        /// <summary>
        /// Defaults to false. The spinner's visibility is updated only through the ShowSpinner
        /// property setter, so a SetValue call made elsewhere leaves the spinner as it is.
        /// </summary>
        public static readonly DependencyProperty ShowSpinnerProperty =
                    DependencyProperty.Register("ShowSpinner",
                    typeof(bool), typeof(ProgressPopup),
                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Defaults to true, and, as with ShowSpinner, the button's visibility follows only the
        /// ShowCancelButton property setter.
        /// </summary>
        public static readonly DependencyProperty ShowCancelButtonProperty =
                    DependencyProperty.Register("ShowCancelButton",
                    typeof(bool), typeof(ProgressPopup),
                    new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        private int ProgressPopupPct
            {
            set
                {

                SetValue(ProgressPctProperty, value);
                }
            }

        public ProgressPopup(Window owner)
            {
            // The owner is assigned before InitializeComponent runs.
            this.Owner = owner;

            this.InitializeComponent();


            }

        //Window is standalone
        public ProgressPopup()
            {
            this.InitializeComponent();
            // Centered on the screen, since there is no owner window to center on.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }

        public void SetPercentDone(int percentDone)
            {
            if (!Dispatcher.CheckAccess())
                {
                // Asynchronous: for example, SetPercentDone(40) called from a worker thread
                // returns before the bar changes.
                Dispatcher.BeginInvoke(new SetPercentDoneDelegate(SetPercentDone), percentDone);
                return;
                }

            // Clears any earlier SetIndeterminate so that the value is drawn as a filled bar.
            progressBar.IsIndeterminate = false;

            ProgressPopupPct = percentDone;
            progressBar.Value = percentDone;
            }


        public void SetIndeterminate()
            {
            if (!Dispatcher.CheckAccess())
                {
                Dispatcher.BeginInvoke(new SetIndeterminateDelegate(SetIndeterminate));
                return;
                }

            progressBar.IsIndeterminate = true;
            }

        public void SetText(string text)
            {
            if (!Dispatcher.CheckAccess())
                {
                Dispatcher.BeginInvoke(new SetTextDelegate(SetText), text);
                return;
                }

            progressText.Text = text;
            }

        public void SetDetails(string text)
            {
            if (!Dispatcher.CheckAccess())
                {
                Dispatcher.BeginInvoke(new SetDetailsDelegate(SetDetails), text);
                return;
                }

            DetailsText.Text = text;
            }

        /// <summary>
        /// Hides Window.Close, so a call through a Window-typed reference skips this method, leaves
        /// closedByCode false and raises CancelButtonClicked.
        /// </summary>
        public new void Close()
            {
            if (!Dispatcher.CheckAccess())
                {
                Dispatcher.BeginInvoke(new CloseDelegate(Close));
                return;
                }

            // Set before base.Close so that OnClosed, which runs inside that call, suppresses the
            // cancel event.
            closedByCode = true;
            base.Close();
            }

        private bool closedByCode;

        protected override void OnClosed(EventArgs e)
            {
            // raise CancelButtonClicked event
            if (CancelButtonClicked != null && !closedByCode)
                {
                CancelButtonClicked(this, EventArgs.Empty);
                }
            base.OnClosed(e);
            }

        public Boolean ShowSpinner
            {
            get
                {
                return (Boolean)GetValue(ShowSpinnerProperty);
                }
            set
                {
                SetValue(ShowSpinnerProperty, value);

                Spinner.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                }
            }

        public Boolean ShowCancelButton
            {
            get
                {
                return (Boolean)GetValue(ShowCancelButtonProperty);
                }
            set
                {
                SetValue(ShowCancelButtonProperty, value);

                btnCancel.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                }
            }


        // event indicating that cancel button of progress popup has been clicked
        public event EventHandler CancelButtonClicked;

        private void btnCancel_Click(object sender, RoutedEventArgs e)
            {
            // raise CancelButtonClicked event
            if (CancelButtonClicked != null)
                {
                // The window stays open after this; the handler decides what follows, and nothing
                // here reads the CancelEventArgs afterward.
                CancelButtonClicked(this, new System.ComponentModel.CancelEventArgs());
                }
            }

        /// <summary>
        /// These delegate types let each method pass itself to Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void SetDetailsDelegate(string s);

        public delegate void CloseDelegate();

        public delegate void SetPercentDoneDelegate(int i);

        public delegate void SetIndeterminateDelegate();

        public delegate void SetTextDelegate(string s);
        }
    }
