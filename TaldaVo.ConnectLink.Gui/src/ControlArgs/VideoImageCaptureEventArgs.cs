using System.Windows;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.MediaPlayer;

namespace TaldaVo.ConnectLink.Gui.ControlArgs
{
    /// <summary>
    /// A frame captured from a video bookmark, with the count read from the bookmark's data file
    /// at that frame.
    /// </summary>
    public class VideoImageCaptureEventArgs : RoutedEventArgs
    {
        public VideoImageCaptureEventArgs(ImageInfo imageInfo)
        {
            ImageInfo = imageInfo;
        }

        public ImageInfo ImageInfo { get; private set; }

        public Bookmark VideoBookmark { get; set; }

        public float Count { get; set; }
    }
}
