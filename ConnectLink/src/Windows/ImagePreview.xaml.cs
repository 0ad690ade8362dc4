/*
 * Shows an image thumbnail in a window that closes itself about half a second after loading:
 * Loaded starts a one-shot DispatcherTimer whose tick calls Close, and unloading clears the image.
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
    /// Interaction logic for ImagePreview.xaml
    /// </summary>
    public partial class ImagePreview : Window
    {
        public ImagePreview()
        {
            InitializeComponent();

            Loaded += ImagePreview_Loaded;
        }

        void ImagePreview_Loaded(object sender, RoutedEventArgs e)
        {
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

        public void SetData(string imageFilePath, DateTime timeStamp)
        {
            var image = new BitmapImage();
            // A relative path makes the Uri constructor throw, so imageFilePath must be absolute.
            var source = new Uri(imageFilePath);

            image.BeginInit();
            // The image is decoded 300 pixels wide, with height scaled to keep the aspect ratio;
            // OnLoad reads the file fully at EndInit, and IgnoreImageCache rereads it even if that
            // path was loaded before.
            image.DecodePixelWidth = 300;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            image.UriSource = source;
            image.EndInit();
            imagePreview.Source = image;
        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            imagePreview.Source = null;
        }

    }
}
