/*
 * Shows a thumbnail, format text and bookmark-type icon in a window that closes itself about half
 * a second after loading. SetData fills the controls, Loaded starts a one-shot DispatcherTimer
 * whose tick calls Close, and unloading clears the thumbnail.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TaldaVo.WebServiceInterfaces;
using TaldaVo.ConnectLink.MediaPlayer;
using TaldaVo.Data;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for VideoPreview.xaml
    /// </summary>
    public partial class VideoPreview : Window
    {
        public VideoPreview()
        {
            InitializeComponent();

            Loaded += ImagePreview_Loaded;
        }

        void ImagePreview_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached so a repeated Loaded event cannot start a second timer.
            Loaded -= ImagePreview_Loaded;

            var timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += timer_Tick;
            timer.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            var timer = (DispatcherTimer)sender;
            // Unhooking and stopping the timer lets it fire only once.
            timer.Tick -= timer_Tick;
            timer.Stop();

            Close();
        }

        public void SetData(string imageFilePath, DateTime timeStamp, string format, string bookmarkType)
        {
            var image = new BitmapImage();
            var source = new Uri(imageFilePath);

            image.BeginInit();
            // The image is decoded 300 pixels wide, read fully at EndInit, and any cached copy of
            // the same path is ignored; a relative imageFilePath makes the Uri constructor throw.
            image.DecodePixelWidth = 300;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            image.UriSource = source;
            image.EndInit();
            imagePreview.Source = image;
            text_format.Text = format;
            // Only "Video" and "Autolog", matched case-sensitively, set an icon; any other value,
            // including null, leaves image_bookmarkType as it was.
            if(bookmarkType == "Video")
                image_bookmarkType.Source = new BitmapImage(new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/cs_video_mod.png"));
            else if(bookmarkType == "Autolog")
                image_bookmarkType.Source = new BitmapImage(new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/cs_autolog_mod.png"));
        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            imagePreview.Source = null;
        }

    }
}
