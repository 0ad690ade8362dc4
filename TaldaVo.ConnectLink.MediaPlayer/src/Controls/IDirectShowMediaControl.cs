using System;
using System.Windows;
using TaldaVo.ConnectLink.MediaPlayer.Players;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// The display part of a DirectShowMediaElement: it shows the player's video (or a still
    /// image) and hands snapshot requests to the player's render implementation.
    /// </summary>
    public interface IDirectShowMediaControl
    {
        event EventHandler<EventArgs> Click;

        void AddMediaPlayerEvents(MediaPlayerBase mediaPlayer);
        void RemoveMediaPlayerEvents(MediaPlayerBase mediaPlayer);
        void SetMediaPlayer(MediaPlayerBase mediaPlayer);
        void Close();
        void ConfigureForNoVideo();
        void DisplayImage(string filePath);
        void ClearImage();
        void GetSnapshot();
        ImageInfo VideoGrab();
        void UpdateDisplaySize(Size windowSize);
    }
}
