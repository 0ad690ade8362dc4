/*
 * Edits a Segment's title, quote, purpose, recommended action and summary, and can undo those
 * edits on cancel. When the DataContext becomes a Segment, its five values are copied into the
 * backup fields. Cancel writes the backups back before requesting close, while Apply requests
 * close without touching the Segment. Both buttons end by raising the bubbling
 * SegmentInfoEditor_CloseRequest routed event, so an ancestor can listen for it and close the
 * editor. ShowButtons controls whether the button panel is visible.
 */
using System.Windows;
using System.Windows.Controls;

using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Interaction logic for SegmentInfoEditor.xaml
    /// </summary>
    public partial class SegmentInfoEditor : UserControl
    {
        #region Private Properties
        /// <summary>
        /// Snapshot of the Segment's values taken in self_DataContextChanged. These stay null until
        /// a Segment is first assigned, and they keep the last Segment's values if the DataContext
        /// later becomes something else.
        /// </summary>
        private string BackupTitle;
        private string BackupPurpose;
        private string BackupQuote;
        private string BackupAction;
        private string BackupSummary;
        #endregion

        #region Public Properties
        /// <summary>
        /// Public Property to display close/cancel buttons
        /// </summary>
        public bool ShowButtons
        {
            get { return (bool)GetValue(ShowButtonsProperty); }
            set { SetValue(ShowButtonsProperty, value); }
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Property to display close/cancel buttons
        /// </summary>
        public static readonly DependencyProperty ShowButtonsProperty = DependencyProperty.Register("ShowButtons",
            typeof(bool),
            typeof(SegmentInfoEditor),
            new FrameworkPropertyMetadata(false, OnShowButtonsChanged)
            );

        /// <summary>
        /// Static callback required by the dependency property system; it forwards to the instance
        /// overload so derived classes can override the reaction. It runs only when the value
        /// actually changes, so with the default of false the panel keeps its XAML visibility until
        /// ShowButtons is first set to true.
        /// </summary>
        private static void OnShowButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SegmentInfoEditor control = (SegmentInfoEditor)d;
            control.OnShowButtonsChanged(e);
        }

        protected virtual void OnShowButtonsChanged(DependencyPropertyChangedEventArgs e)
        {
            this.ButtonsPanel.Visibility = this.ShowButtons ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        /// <summary>
        /// The event that is fired when closing
        /// </summary>
        public static readonly RoutedEvent SegmentInfoEditor_CloseRequestEvent = EventManager.RegisterRoutedEvent(
    "SegmentInfoEditor_CloseRequest", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SegmentInfoEditor));

        #region Events
        /// <summary>
        /// The event that is fired when closing
        /// </summary>
        public event RoutedEventHandler SegmentInfoEditor_CloseRequest
        {
            add { AddHandler(SegmentInfoEditor_CloseRequestEvent, value); }
            remove { RemoveHandler(SegmentInfoEditor_CloseRequestEvent, value); }
        }

        protected RoutedEventArgs RaiseSegmentInfoEditor_CloseRequestEvent()
        {
            return RaiseSegmentInfoEditor_CloseRequestEvent(this);
        }

        /// <summary>
        /// Returns null without raising anything when target is null; otherwise it raises the event
        /// and returns the args so a caller can inspect them.
        /// </summary>
        internal static RoutedEventArgs RaiseSegmentInfoEditor_CloseRequestEvent(DependencyObject target)
        {
            if (target == null) { return null; }

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = SegmentInfoEditor_CloseRequestEvent;
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }
        #endregion

        #region Constructor
        public SegmentInfoEditor()
        {
            InitializeComponent();
        }
        #endregion        

        #region Event Handlers
        /// <summary>
        /// Apply leaves the Segment's current values in place and only requests closing.
        /// </summary>
        private void Button_ApplyClick(object sender, RoutedEventArgs e)
        {
            RaiseSegmentInfoEditor_CloseRequestEvent();
        }

        /// <summary>
        /// Restores the snapshot only when the DataContext is still a Segment, then closes either
        /// way. Any values edited since the last DataContext change are overwritten with the
        /// backups.
        /// </summary>
        private void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is Segment)
            {
                Segment segment = (Segment)this.DataContext;
                segment.SegmentTitle = this.BackupTitle;
                segment.SegmentQuote = this.BackupQuote;
                segment.SegmentPurpose = this.BackupPurpose;
                segment.SegmentRecommendedAction = this.BackupAction;
                segment.SegmentSummary = this.BackupSummary;                
            }
            RaiseSegmentInfoEditor_CloseRequestEvent();
        }
        #endregion

        private void self_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is Segment)
            {
                Segment segment = (Segment)this.DataContext;
                this.BackupTitle = segment.SegmentTitle;
                this.BackupQuote = segment.SegmentQuote;
                this.BackupPurpose = segment.SegmentPurpose;
                this.BackupAction = segment.SegmentRecommendedAction;
                this.BackupSummary = segment.SegmentSummary;
            }
        }
    }
}
