using System;
using System.Windows;

namespace TaldaVo.ConnectLink.MediaPlayer
{
    /// <summary>
    /// Raised by a player when it grabs a frame; the element re-raises it as its ImageCaptured
    /// routed event.
    /// </summary>
    public class ImageCapturedEventArgs : RoutedEventArgs
    {
        public ImageCapturedEventArgs(ImageInfo imageInfo)
        {
            ImageInfo = imageInfo;
        }

        public ImageInfo ImageInfo { get; private set; }
    }

    /// <summary>
    /// Raised when a graph can't be built or run; Mode tells which step failed.
    /// </summary>
    public class MediaFailedEventArgs : RoutedEventArgs
    {
        public MediaFailedEventArgs(string message, Exception exception, MediaFailureMode mode)
        {
            Message = message;
            Exception = exception;
            Mode = mode;
        }

        public string Message { get; private set; }
        public Exception Exception { get; private set; }
        public MediaFailureMode Mode { get; private set; }
    }

    /// <summary>
    /// Raised when one of the capture's record graphs has stopped.
    /// </summary>
    public class GraphStopEventArgs : EventArgs
    {
        public GraphStopEventArgs(int graphNumber)
        {
            GraphNumber = graphNumber;
        }

        public int GraphNumber { get; private set; }
    }

    /// <summary>
    /// Lets a handler cancel a button's action before it runs.
    /// </summary>
    public class PreButtonClickedArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// The capture device's audio could not be connected into the graph.
    /// </summary>
    public class AudioConnectionFailedException : Exception
    {
        public AudioConnectionFailedException()
            : base("The audio capture device could not be connected.")
        {
        }
    }

    /// <summary>
    /// The video renderer refused the display (E_DDRAW_CAPS_NOT_SUITABLE).
    /// </summary>
    public class DirectDrawVideoNotCompatibleException : Exception
    {
        public DirectDrawVideoNotCompatibleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Asks for the clip between two positions of a video file to be cut, with or without its
    /// sound.
    /// </summary>
    public class VideoClipEventArgs : RoutedEventArgs
    {
        public VideoClipEventArgs(string videoFilePath, long startTimeInMediaTime, long endTimeInMediaTime,
            long startFrameNumber, long endFrameNumber, bool muteAudio)
        {
            VideoFilePath = videoFilePath;
            StartTimeInMediaTime = startTimeInMediaTime;
            EndTimeInMediaTime = endTimeInMediaTime;
            StartFrameNumber = startFrameNumber;
            EndFrameNumber = endFrameNumber;
            MuteAudio = muteAudio;
        }

        public string VideoFilePath { get; private set; }
        public long StartTimeInMediaTime { get; private set; }
        public long EndTimeInMediaTime { get; private set; }
        public long StartFrameNumber { get; private set; }
        public long EndFrameNumber { get; private set; }
        public bool MuteAudio { get; private set; }
    }

    /// <summary>
    /// A sound recorded over the video: the WAV file, where in the video it starts, and whether it
    /// replaces the video's own sound or is mixed with it.
    /// </summary>
    public class AudioRecordEventArgs : RoutedEventArgs
    {
        public AudioRecordEventArgs(string audioFilePath, long startTimeInMilliseconds, bool replaceAudio)
        {
            AudioFilePath = audioFilePath;
            StartTimeInMilliseconds = startTimeInMilliseconds;
            ReplaceAudio = replaceAudio;
        }

        public string AudioFilePath { get; private set; }
        public long StartTimeInMilliseconds { get; private set; }
        public bool ReplaceAudio { get; private set; }
    }

    /// <summary>
    /// The player has moved to another frame.
    /// </summary>
    public class MediaSeekPositionChangedEventArgs : RoutedEventArgs
    {
        public MediaSeekPositionChangedEventArgs(long frameNumber, long position)
        {
            FrameNumber = frameNumber;
            Position = position;
        }

        public long FrameNumber { get; private set; }
        public long Position { get; private set; }
    }
}
