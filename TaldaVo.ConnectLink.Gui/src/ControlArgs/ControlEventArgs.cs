using System.Windows;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Gui.Controls;

namespace TaldaVo.ConnectLink.Gui.ControlArgs
{
    /// <summary>
    /// Raised by JobDataViewer when the selected bookmark (or job) changes.
    /// </summary>
    public class BookmarkChangedEventArgs : RoutedEventArgs
    {
        public BookmarkChangedEventArgs(Bookmark bookmark)
        {
            Bookmark = bookmark;
        }

        public Bookmark Bookmark { get; private set; }
    }

    /// <summary>
    /// Raised by JobDataViewer when a segment is selected.
    /// </summary>
    public class SegmentChangedEventArgs : RoutedEventArgs
    {
        public SegmentChangedEventArgs(Segment segment)
        {
            Segment = segment;
        }

        public Segment Segment { get; private set; }
    }

    /// <summary>
    /// Carries a player command that JobDataViewer's context menu asks its host to run.
    /// </summary>
    public class DataViewerCommandEventArgs : RoutedEventArgs
    {
        public DataViewerCommandEventArgs(JobDataViewer.CommandRequest request)
        {
            Request = request;
        }

        public JobDataViewer.CommandRequest Request { get; private set; }
    }
}
