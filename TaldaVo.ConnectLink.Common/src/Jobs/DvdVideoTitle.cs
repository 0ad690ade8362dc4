using System;
using System.Collections.Generic;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    /// <summary>
    /// One title captured from a DVD: the VOB file it was written to and the chapter marks
    /// within it, which become bookmarks of the imported job.
    /// </summary>
    public class DvdVideoTitle
    {
        private readonly List<TimeSpan> mBookmarks = new List<TimeSpan>();

        public DvdVideoTitle(string outputFile)
        {
            VobFile = outputFile;
        }

        public string VobFile { get; private set; }

        public List<TimeSpan> Bookmarks
        {
            get { return mBookmarks; }
        }
    }
}
