/*
 * Lets the user place the time, date and count overlays on a capture preview and keeps their
 * positions in the shared capture settings. Preview_Loaded creates one draggable floater per
 * overlay, and each finished drag runs ApplyChanges, which writes the floater's position as a
 * fraction of the preview size. RestoreAdorners and ResetAdorners go the other way: they scale
 * stored or default fractions back to pixels and move the floaters. SaveState takes a snapshot
 * from the database that CancelChanges later copies back, so SaveState must run first for a cancel
 * to do anything. Checkbox handlers only show or collapse the floaters.
 */
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Gui.Controls;

namespace ConnectLink.ProgramSettings
{
    public partial class CaptureSettings : UserControl
    {
        #region CaptureSettings Dialog Declarations
        /// <summary>
        /// Floaters on the preview; null until the preview has loaded with a nonzero width and
        /// again after it unloads, so every method checks them before use.
        /// </summary>
        private DraggableContentControl _count, _time, _date;
        /// <summary>
        /// Snapshot from the database used by CancelChanges; stays null until SaveState runs.
        /// </summary>
        private TaldaVo.ConnectLink.Common.Data.CaptureSettings _savedCaptureSettings;
        #endregion
        #region CaptureSettings Dialog Constructor
        public CaptureSettings()
        {
            InitializeComponent();

            // Without a running AppLauncher, the control is built but no DataContext is bound.
            if (AppLauncher.Instance == null)
                return;

            DataContext = Utilities.SystemData.CaptureSettings;
        }
        #endregion
        #region CaptureSettings Dialog Methods
        /// <summary>
        /// Turns all three overlays back on and moves the floaters to their default spots; the
        /// stored rectangles change only when ApplyChanges runs next.
        /// </summary>
        public void SetDefaults()
        {
            Utilities.SystemData.CaptureSettings.ShowCountOverlay = true;
            Utilities.SystemData.CaptureSettings.ShowDateOverlay = true;
            Utilities.SystemData.CaptureSettings.ShowTimeOverlay = true;
            ResetAdorners();
        }

        /// <summary>
        /// Copies the snapshot's visibility flags and rectangles back into the live settings, then
        /// moves the floaters to match. If SaveState was never called, nothing changes.
        /// </summary>
        public void CancelChanges()
        {
            if (_savedCaptureSettings != null)
            {
                Utilities.SystemData.CaptureSettings.ShowCountOverlay = _savedCaptureSettings.ShowCountOverlay;
                Utilities.SystemData.CaptureSettings.ShowDateOverlay = _savedCaptureSettings.ShowDateOverlay;
                Utilities.SystemData.CaptureSettings.ShowTimeOverlay = _savedCaptureSettings.ShowTimeOverlay;
                Utilities.SystemData.CaptureSettings.TimeRect = _savedCaptureSettings.TimeRect;
                Utilities.SystemData.CaptureSettings.DateRect = _savedCaptureSettings.DateRect;
                Utilities.SystemData.CaptureSettings.CountRect = _savedCaptureSettings.CountRect;
                RestoreAdorners();
            }
        }

        /// <summary>
        /// Reads the persisted capture settings, not the live in-memory ones, so later edits to the
        /// live object leave the snapshot untouched.
        /// </summary>
        public void SaveState()
        {
            _savedCaptureSettings = TaldaVo.ConnectLink.Common.Database.SqliteDatabaseConnection.Instance.GetApplicationSettings<TaldaVo.ConnectLink.Common.Data.CaptureSettings>();
        }

        /// <summary>
        /// Converts each floater's pixel position into a fraction of the preview so it stays valid
        /// at any preview size. For example, a floater at X 320 in a 640-wide preview stores X 0.5.
        /// Height is stored the same way, as a fraction of the preview height.
        /// </summary>
        public void ApplyChanges()
        {
            try
            {
                // One Rect is reused for all three overlays; Rect is a value struct, so each
                // assignment to a settings property stores a copy.
                var newRect = new Rect();

                if (_time != null)
                {
                    
                    newRect.X = _time.Adorner.Position.X / (double)ScreenPreview.ActualWidth;
                    newRect.Y = _time.Adorner.Position.Y / (double)ScreenPreview.ActualHeight;
                    newRect.Height = _time.ActualHeight / ScreenPreview.ActualHeight;
                    Utilities.SystemData.CaptureSettings.TimeRect = newRect;
                }
                if (_date != null)
                {
                    newRect.X = _date.Adorner.Position.X / (double)ScreenPreview.ActualWidth;
                    newRect.Y = _date.Adorner.Position.Y / (double)ScreenPreview.ActualHeight;
                    newRect.Height = _date.ActualHeight / ScreenPreview.ActualHeight;
                    Utilities.SystemData.CaptureSettings.DateRect = newRect;
                }
                if (_count != null)
                {
                    newRect.X = _count.Adorner.Position.X / (double)ScreenPreview.ActualWidth;
                    newRect.Y = _count.Adorner.Position.Y/ (double)ScreenPreview.ActualHeight;
                    newRect.Height = _count.ActualHeight/ ScreenPreview.ActualHeight;
                    Utilities.SystemData.CaptureSettings.CountRect = newRect;
                    
                }

            }
            catch
            {
                // Any exception while reading positions sends every existing floater back to its
                // default spot instead of leaving the error to the caller.
                ResetAdorners();
            }

        }

        /// <summary>
        /// Scales the default fractional rectangles up to preview pixels and moves each existing
        /// floater there. The stored rectangles are left as they are.
        /// </summary>
        public void ResetAdorners()
        {
            var newRect = new Rect();
            if (_time != null)
            {
                // Fraction to pixels: a default X of 0.25 in a 640-wide preview gives 160.
                newRect.X = Utilities.SystemData.CaptureSettings.DefaultTimeRect.X * ScreenPreview.ActualWidth;
                newRect.Y = Utilities.SystemData.CaptureSettings.DefaultTimeRect.Y * ScreenPreview.ActualHeight;
                newRect.Width = 105;
                newRect.Height = Utilities.SystemData.CaptureSettings.DefaultTimeRect.Height;
                _time.Reposition(new Point(newRect.X, newRect.Y));
            }
            if (_date != null)
            {
                newRect.X = Utilities.SystemData.CaptureSettings.DefaultDateRect.X * ScreenPreview.ActualWidth;
                newRect.Y = Utilities.SystemData.CaptureSettings.DefaultDateRect.Y * ScreenPreview.ActualHeight;
                newRect.Width = 85;
                newRect.Height = Utilities.SystemData.CaptureSettings.DefaultDateRect.Height;
                _date.Reposition(new Point(newRect.X, newRect.Y));
            }
            if (_count != null)
            {
                newRect.X = Utilities.SystemData.CaptureSettings.DefaultCountRect.X * ScreenPreview.ActualWidth;
                newRect.Y = Utilities.SystemData.CaptureSettings.DefaultCountRect.Y * ScreenPreview.ActualHeight;
                newRect.Width = 75;
                newRect.Height = Utilities.SystemData.CaptureSettings.DefaultCountRect.Height;
                _count.Reposition(new Point(newRect.X, newRect.Y));
            }
        }

        /// <summary>
        /// The reverse of ApplyChanges: the stored fractions are multiplied by the current preview
        /// size, so 0.5 in a 640-wide preview puts a floater back at X 320.
        /// </summary>
        public void RestoreAdorners()
        {
            var newRect = new Rect();

            if (_time != null)
            {
                newRect.X = Utilities.SystemData.CaptureSettings.TimeRect.X * ScreenPreview.ActualWidth;
                newRect.Y = Utilities.SystemData.CaptureSettings.TimeRect.Y * ScreenPreview.ActualHeight;
                newRect.Width = 105;
                newRect.Height = Utilities.SystemData.CaptureSettings.TimeRect.Height;
                _time.Reposition(new Point(newRect.X, newRect.Y));
            }
            if (_date != null)
            {
                newRect.X = Utilities.SystemData.CaptureSettings.DateRect.X * ScreenPreview.ActualWidth;
                newRect.Y = Utilities.SystemData.CaptureSettings.DateRect.Y * ScreenPreview.ActualHeight;
                newRect.Width = 85;
                newRect.Height = Utilities.SystemData.CaptureSettings.DateRect.Height;
                _date.Reposition(new Point(newRect.X, newRect.Y));
            }
            if (_count != null)
            {
                newRect.X = Utilities.SystemData.CaptureSettings.CountRect.X * ScreenPreview.ActualWidth;
                newRect.Y = Utilities.SystemData.CaptureSettings.CountRect.Y * ScreenPreview.ActualHeight;
                newRect.Width = 75;
                newRect.Height = Utilities.SystemData.CaptureSettings.CountRect.Height;
                _count.Reposition(new Point(newRect.X, newRect.Y));


            }

        }
        /// <summary>
        /// Formats a length given in centimeters in the user's chosen units and decimal precision.
        /// The value is converted first for meters, feet and inches and passed through unchanged
        /// for centimeters.
        /// </summary>
        private string GetCountString(int count)
        {
            string distance;

            switch (Utilities.SystemData.Preferences.DisplayUnits)
            {
                case DistanceDisplayUnits.Meters:
                    distance = Utilities.GetDistanceDisplayString(Utilities.CentimetersToMeters(count),
                        Utilities.SystemData.Preferences.DisplayUnits,
                        Utilities.SystemData.Preferences.DecimalPrecision, true);
                    break;

                case DistanceDisplayUnits.Feet:
                    distance = Utilities.GetDistanceDisplayString(Utilities.CentimetersToFeet(count),
                        Utilities.SystemData.Preferences.DisplayUnits,
                        Utilities.SystemData.Preferences.DecimalPrecision, true);
                    break;

                case DistanceDisplayUnits.Inches:
                    distance = Utilities.GetDistanceDisplayString(Utilities.CentimetersToInches(count),
                        Utilities.SystemData.Preferences.DisplayUnits,
                        Utilities.SystemData.Preferences.DecimalPrecision, true);
                    break;

                // Any unit not listed above, including centimeters, falls through here with no
                // conversion.
                default: //Centimeters
                    distance = Utilities.GetDistanceDisplayString(count,
                        Utilities.SystemData.Preferences.DisplayUnits,
                        Utilities.SystemData.Preferences.DecimalPrecision, true);
                    break;
            }

            return string.Format("{0}", distance);
        }
        #endregion
        #region CaptureSettings Dialog Event Handlers
        /// <summary>
        /// Builds the floaters once the preview has a real size. Positions are stored as fractions
        /// and need ActualWidth and ActualHeight to turn into pixels.
        /// </summary>
        private void Preview_Loaded(object sender, RoutedEventArgs e)
        {
            var newRect = new Rect();
            if (Utilities.SystemData == null)
                return;

            // Before layout, ActualWidth is 0, every pixel position would collapse to 0, and
            // nothing is created.
            if (ScreenPreview.ActualWidth > 0)
            {
                // The null checks keep a repeated Loaded event from stacking a second floater on
                // the preview.
                if (_time == null)
                {
                    newRect.X = Utilities.SystemData.CaptureSettings.TimeRect.X * ScreenPreview.ActualWidth;
                    newRect.Y = Utilities.SystemData.CaptureSettings.TimeRect.Y * ScreenPreview.ActualHeight;
                    newRect.Width = 105;
                    newRect.Height = Utilities.SystemData.CaptureSettings.TimeRect.Height;
                    // The time floater shows the current time as sample text, and its starting
                    // position comes from the stored fractional rectangle.
                    _time = new DraggableContentControl(ScreenPreview,
                                                       new CaptureFloaterContent(System.DateTime.Now.ToLongTimeString()),
                                                       new Point(newRect.X, newRect.Y), false);
                    _time.DragComplete += DragComplete;
                    // A floater whose overlay is switched off is still created but collapsed, so
                    // its checkbox can show it later without rebuilding it.
                    if (!Utilities.SystemData.CaptureSettings.ShowTimeOverlay)
                        _time.Visibility = Visibility.Collapsed;
                }
                if (_date == null)
                {
                    newRect.X = Utilities.SystemData.CaptureSettings.DateRect.X * ScreenPreview.ActualWidth;
                    newRect.Y = Utilities.SystemData.CaptureSettings.DateRect.Y * ScreenPreview.ActualHeight;
                    newRect.Width = 85;
                    newRect.Height = Utilities.SystemData.CaptureSettings.DateRect.Height;
                    
                    _date = new DraggableContentControl(ScreenPreview,
                                                       new CaptureFloaterContent(System.DateTime.Now.ToShortDateString()),
                                                       new Point(newRect.X, newRect.Y), false);
                    _date.DragComplete += DragComplete;
                    if (!Utilities.SystemData.CaptureSettings.ShowDateOverlay)
                        _date.Visibility = Visibility.Collapsed;
                }
                if (_count == null)
                {
                    newRect.X = Utilities.SystemData.CaptureSettings.CountRect.X * ScreenPreview.ActualWidth;
                    newRect.Y = Utilities.SystemData.CaptureSettings.CountRect.Y * ScreenPreview.ActualHeight;
                    newRect.Width = 100;
                    newRect.Height = Utilities.SystemData.CaptureSettings.CountRect.Height;

                    // The count text goes through GetCountString, so the sample follows the user's
                    // display units.
                    _count = new DraggableContentControl(ScreenPreview,
                                                        new CaptureFloaterContent(GetCountString(342)),
                                                        new Point(newRect.X, newRect.Y), false);
                    _count.DragComplete += DragComplete;
                    if (!Utilities.SystemData.CaptureSettings.ShowCountOverlay)
                        _count.Visibility = Visibility.Collapsed;
                }

            }
        }
        /// <summary>
        /// Detaches each floater's handler, removes its adorner from the preview and clears the
        /// field, so the next Loaded builds fresh floaters.
        /// </summary>
        private void Preview_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_time != null)
            {
                _time.DragComplete -= DragComplete;
                _time.Adorner.RemoveAdorner();
                _time = null;
            }
            if (_date != null)
            {
                _date.DragComplete -= DragComplete;
                _date.Adorner.RemoveAdorner();
                _date = null;
            }
            if (_count != null)
            {
                _count.DragComplete -= DragComplete;
                _count.Adorner.RemoveAdorner();
                _count = null;
            }
        }

        /// <summary>
        /// Each finished drag writes positions to the live settings at once; CancelChanges can undo
        /// this only from the SaveState snapshot.
        /// </summary>
        private void DragComplete(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        /// <summary>
        /// The checkbox handlers toggle only the floater's visibility; before the preview has
        /// loaded they do nothing.
        /// </summary>
        private void cbCount_Checked(object sender, RoutedEventArgs e)
        {
            if (_count != null)
                _count.Visibility = Visibility.Visible;
        }

        private void cbCount_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_count != null)
                _count.Visibility = Visibility.Collapsed;
        }

        private void cbDate_Checked(object sender, RoutedEventArgs e)
        {
            if (_date != null)
                _date.Visibility = Visibility.Visible;
        }

        private void cbDate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_date != null)
                _date.Visibility = Visibility.Collapsed;
        }

        private void cbTime_Checked(object sender, RoutedEventArgs e)
        {
            if (_time != null)
                _time.Visibility = Visibility.Visible;
        }

        private void cbTime_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_time != null)
                _time.Visibility = Visibility.Collapsed;
        }
        #endregion

    }
}
