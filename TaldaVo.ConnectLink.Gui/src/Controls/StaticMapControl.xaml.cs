/*
 * Shows a StaticMap image sized to this control, with zoom buttons and a click that opens the
 * map's link. Whenever the control loads or its DataContext changes to a StaticMap, Display_Map
 * copies the control's actual pixel size onto the map. It then asks the map to regenerate its
 * image if the size changed or no image exists yet. The zoom handlers change ZoomLevel and
 * regenerate at the current size. The ShowDetails setter shrinks the map's height to leave room
 * for details, and LinkUrl exposes the map's link.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using TaldaVo.ConnectLink.Common.Mapping;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Interaction logic for StaticMapControl.xaml
    /// </summary>
    public partial class StaticMapControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Public Properties
        /// <summary>
        /// Public Property to display controls
        /// </summary>
        public bool ShowControls
        {
            get { return (bool)GetValue(ShowControlsProperty); }
            set { SetValue(ShowControlsProperty, value); }
        }

        /// <summary>
        /// Public Property to display details
        /// </summary>
        public bool ShowDetails
        {
            get { return (bool)GetValue(ShowDetailsProperty); }
            set
            {
                // Each assignment of true through this setter subtracts 44 again, so a height of
                // 300 becomes 256 and then 212. Bindings, styles and XAML attributes set the
                // dependency property directly and skip this adjustment. A later Display_Map call
                // also resets MapHeight to the control's ActualHeight.
                if (value == true)
                {
                    //user wants to show the details on map, adjust the Map Height
                    if (this.DataContext is StaticMap)
                    {
                        StaticMap map = (StaticMap)this.DataContext;
                        map.MapHeight = map.MapHeight - 44;                        
                    }
                }
                SetValue(ShowDetailsProperty, value);
            }
        }

        /// <summary>
        /// The URL associated with the map
        /// </summary>
        public string LinkUrl
        {
            get
            {
                // Returns an empty string rather than null when the DataContext is not a
                // StaticMap.
                if (this.DataContext is StaticMap)
                {
                    StaticMap map = (StaticMap)this.DataContext;
                    return map.LinkUrl;
                }
                return string.Empty;
            }
        }
        #endregion        

        #region Property Changed
        [field: NonSerialized()]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty ShowControlsProperty = DependencyProperty.Register("ShowControls",
            typeof(bool),
            typeof(StaticMapControl),
            new UIPropertyMetadata(false)
        );

        public static readonly DependencyProperty ShowDetailsProperty = DependencyProperty.Register("ShowDetails",
            typeof(bool),
            typeof(StaticMapControl),
            new UIPropertyMetadata(false)
        );
        #endregion

        #region Constructor
        public StaticMapControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Private Methods
        private void Display_Map(StaticMap map)
        {
            // The casts truncate, so a size below one pixel also counts as not laid out yet.
            // Because both Loaded and DataContextChanged call this method, the other handler gives
            // a later chance to size the map.
            if((int)this.ActualHeight == 0 || (int)this.ActualWidth == 0)
            {
                //control is not loaded yet, return!
                return;
            }

            // The sizes are compared before they are overwritten. For a 400x300 map in a 500x300
            // control, sizeChanged is true and the image is regenerated; a matching size with an
            // existing MapImage skips regeneration.
            bool sizeChanged = map.MapHeight != (int)this.ActualHeight || map.MapWidth != (int)this.ActualWidth;

            //set the width and height of the map
            map.MapHeight = (int)this.ActualHeight;
            map.MapWidth = (int)this.ActualWidth;

            // The size is stored even when ShowMap is false, so it is already current if the map
            // is shown later.
            if(!map.ShowMap)
            {
                //map cannot be shown, just return
                return;
            }

            //regenerate the map if the size differs or there is no image yet
            if (sizeChanged ||
                map.MapImage == null)
            {
                map.GenerateMap((int)this.ActualWidth, (int)this.ActualHeight);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The zoom handlers regenerate directly at the control's actual size, whether or not that
        /// size changed.
        /// </summary>
        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is StaticMap)) { return; }
            ((StaticMap)this.DataContext).ZoomLevel += 1;
            ((StaticMap)this.DataContext).GenerateMap((int)this.ActualWidth, (int)this.ActualHeight);
        }

        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is StaticMap)) { return; }
            ((StaticMap)this.DataContext).ZoomLevel -= 1;
            ((StaticMap)this.DataContext).GenerateMap((int)this.ActualWidth, (int)this.ActualHeight);
        }

        /// <summary>
        /// Hands the map's LinkUrl to Process.Start on each left-button release over the map.
        /// </summary>
        private void Map_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(this.DataContext is StaticMap)
            {
                //user wants to launch the website associated with this map
                Process.Start(((StaticMap)this.DataContext).LinkUrl);
            }
        }

        private void gridMapMain_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is StaticMap)) { return; }
            Display_Map((StaticMap)this.DataContext);
        }

        private void StaticMapControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(this.DataContext is StaticMap)) { return; }
            Display_Map((StaticMap)this.DataContext);
        }
        #endregion
    }
}
