/*
 * Shows a Bookmark's timestamp and hands the bookmark's MediaFileInfo to an ImageInfoDisplay
 * created once in the constructor. When that display raises DoneButtonClicked, the bookmark's
 * media info is passed to Utilities.UpdateImageMetadata. A separate handler loads a preview bitmap
 * from a path string and falls back to a packaged placeholder image. Dispose detaches both event
 * handlers and drops the display.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.ConnectLink.MediaPlayer.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    public partial class ImageEditorControl : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Reused for every bookmark; OnDataContextChanged keeps its DataContext in step with this
        /// control's bookmark.
        /// </summary>
        private ImageInfoDisplay _imageInfoDisplay;

        public ImageEditorControl()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            _imageInfoDisplay = new ImageInfoDisplay();
            _imageInfoDisplay.DoneButtonClicked += imageInfoDisplay_DoneButtonClicked;
        }

        /// <summary>
        /// Expects the new value to be a file path: null clears the preview, while an empty or
        /// nonexistent path shows the placeholder.
        /// </summary>
        private void image_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var imageFile = e.NewValue as string;

                if (imageFile == null)
                {
                    ImagePreview.Source = null;
                }
                else
                {
                    Uri uri;
                    if (imageFile.Length == 0 || !System.IO.File.Exists(imageFile))
                    {
                        uri = new Uri(@"pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/image_unavailable.jpg");
                    }
                    else
                    {
                        uri = new Uri(imageFile);
                    }

                    // IgnoreImageCache with OnLoad decodes the whole file immediately, so the file
                    // is not held open and a changed file at the same path is read again rather
                    // than taken from the cache.
                    ImagePreview.Source = BitmapDecoder.Create(uri, BitmapCreateOptions.IgnoreImageCache,
                            BitmapCacheOption.OnLoad).Frames[0];
                }
            }
            catch (Exception ex)
            {
                // Any decoding failure, such as an unreadable file, ends with the placeholder;
                // this fallback decode is not itself guarded.
                Trace.WriteLine(ex.Message);
                ImagePreview.Source =
                    BitmapDecoder.Create(
                        new Uri(
                            @"pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/image_unavailable.jpg"),
                        BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad).Frames[0];
            }
        }

        void imageInfoDisplay_DoneButtonClicked(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                // DataContext must be a Bookmark whose MediaFileInfo is an ImageFileInfo, or these
                // casts throw InvalidCastException.
                Bookmark b = (Bookmark) DataContext;
                Utilities.UpdateImageMetadata((ImageFileInfo) b.MediaFileInfo);
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Cleared first so that a null or non-Bookmark context leaves the info display with no
            // stale bookmark data.
            _imageInfoDisplay.DataContext = null;
            if (e.NewValue != null)
            {
                var b = e.NewValue as Bookmark;
                if (b != null)
                {
                    TbTime.Text = b.TimeStamp.ToLongTimeString();
                    _imageInfoDisplay.DataContext = b.MediaFileInfo;
                }
            }
            else
            {
                // Only a null context resets the time text; a non-Bookmark value leaves TbTime
                // unchanged.
                TbTime.Text = "0";
            }
        }

        #region IDisposable Interface

        public void Dispose()
        {
            DataContextChanged -= OnDataContextChanged;
            if (_imageInfoDisplay != null)
            {
                _imageInfoDisplay.DoneButtonClicked -= imageInfoDisplay_DoneButtonClicked;
                // On a second call the null check skips this block.
                _imageInfoDisplay = null;
            }
        }

        #endregion IDisposable Interface

        #region INotifyPropertyChanged Interface

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Interface

        #region TabName Enum

        public enum TabName
        {
            IssueTag
        }

        #endregion TabName Enum
    }
}
