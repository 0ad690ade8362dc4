using System.Drawing;

namespace TaldaVo.ConnectLink.MediaPlayer
{
    /// <summary>
    /// A frame grabbed from a player: the picture, the frame (or media time) it was taken at and
    /// the file or device it came from. Callers set RelativeVideoFilePath to the bookmark's path.
    /// </summary>
    public class ImageInfo
    {
        public ImageInfo(Bitmap image, long frameNumber, string relativeVideoFilePath)
        {
            Image = image;
            FrameNumber = frameNumber;
            RelativeVideoFilePath = relativeVideoFilePath;
        }

        public Bitmap Image { get; private set; }
        public long FrameNumber { get; private set; }
        public string RelativeVideoFilePath { get; set; }
    }
}
