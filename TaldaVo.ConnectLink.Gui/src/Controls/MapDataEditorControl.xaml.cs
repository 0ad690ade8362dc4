/*
 * Shows a bookmark's map in an embedded browser. A Bookmark DataContext first loads default.html
 * from the application folder. When that navigation finishes, the handler detaches itself and
 * makes sure a copy of the MapTools folder exists in the bookmark segment's folder, named after
 * the map. It then writes the bookmark's map data into that copy as JSON and navigates to the
 * copy's map.html. A null DataContext resets the time text, and Dispose detaches the DataContext
 * handler.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Navigation;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Jobs;


namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Interaction logic for MapDataEditorControl.xaml
    /// </summary>
    public partial class MapDataEditorControl : System.Windows.Controls.UserControl
    {
        private Bookmark _bookmark;
        private const string MAPTOOLSPATH = "MapTools";
        private const string DEFAULTPAGEHTMLNAME = "default.html";
        private const string MAPHTMLNAME = "map.html";
        private const string MAPURIPREFIX = "file://127.0.0.1";
        private const string JSONDATAFILEPATH = "assets\\js\\json_features.js";

        public MapDataEditorControl()
        {
            this.InitializeComponent();
            this.DataContextChanged += OnDataContextChanged;
        }

        private void LoadBrowser()
        {
            string defaultHtmlFilePath = Path.Combine(Utilities.ApplicationPath, DEFAULTPAGEHTMLNAME);

            Browser.Navigated += this.default_Navigated;
            Browser.Navigate(new Uri(defaultHtmlFilePath));
        }

        public enum TabName
        {
            IssueTag
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Cleared first, so a non-Bookmark DataContext leaves no bookmark for a pending
            // navigation to use.
            _bookmark = null;

            if (e.NewValue != null)
            {
                var bookmark = e.NewValue as Bookmark;

                if (bookmark != null)
                {
                    _bookmark = bookmark;
                    LoadBrowser();
                   
                }
            }
            else
            {
                TbTime.Text = "0";
                _bookmark = null;
            }
        }
       
        private void default_Navigated(object sender, NavigationEventArgs e)
        {
            // Detaching here means each LoadBrowser call leads to one map step only, so a later
            // navigation, such as to map.html, does not run it again.
            if (Browser != null)
                Browser.Navigated -= this.default_Navigated;
            else
                return;

            if (_bookmark == null)
                return;

            string mapId = Path.GetFileNameWithoutExtension(_bookmark.RelativeMapFilePath);
            
            if (string.IsNullOrEmpty(mapId))
                return;

            string recordingPath = Path.Combine(_bookmark.Segment.Path, mapId);

            // The tools are copied only when the folder is missing, and an existing folder is
            // reused as it is. The JSON file below is still rewritten each time.
            if (!Directory.Exists(recordingPath))
            {
                //--copy the map tools to the recording folder
                var mapToolsFolderPath = new System.IO.DirectoryInfo(System.IO.Path.Combine(Utilities.ApplicationPath, MAPTOOLSPATH));
                // Without the MapTools folder the browser stays on the default page and the time
                // text is not set.
                if (!Directory.Exists(mapToolsFolderPath.FullName))
                    return;
                DirectoryEx.CreateDirectory(recordingPath);
                DirectoryEx.Copy(mapToolsFolderPath, new DirectoryInfo(recordingPath));
            }

            var file = new MapDataFile(_bookmark.MapFilePath);            

            string jsonFile = System.IO.Path.Combine(recordingPath, JSONDATAFILEPATH);
            file.ParseToLocalJson(jsonFile);

            string newAbsRecordingFilePath = recordingPath.Replace(':', '$');
            string mapHtmlFilePath = System.IO.Path.Combine(newAbsRecordingFilePath, MAPHTMLNAME);
            string mapHtmlUri = System.IO.Path.Combine(MAPURIPREFIX, mapHtmlFilePath);
           
            Browser.Navigated += this.map_Navigated;
            Browser.Navigate(new Uri(mapHtmlUri));

            TbTime.Text = _bookmark.TimeStamp.ToLongTimeString();
        }       

        private void map_Navigated(object sender, NavigationEventArgs e)
        {
        }

        public void Dispose()
        {
            this.DataContextChanged -= OnDataContextChanged;
            _bookmark = null;
        }
    }
}
