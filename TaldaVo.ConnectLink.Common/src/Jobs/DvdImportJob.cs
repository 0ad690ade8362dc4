using System;
using System.Collections.Generic;
using System.IO;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Video;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    /// <summary>
    /// Job type which takes data loaded from a DVD (titles list) and imports it into a job structure
    /// </summary>
    public class DvdImportJob : DatabaseJob
    {
        /// <summary>
        /// creates a job from a list of dvd video titles and a folder path
        /// </summary>
        /// <param name="videoTitles">Enumerable of video titles</param>
        /// <param name="savedFolderPath">Path to the folder which will contain the job database, and be the root of the working directory</param>
        /// <param name="tempData">JobTempData to take the desired job parameters from.</param>
        /// <exception cref="ArgumentNullException">When any of the arguments is null or empty</exception>
        public DvdImportJob(IEnumerable<DvdVideoTitle> videoTitles, string savedFolderPath, Job tempData)
        {
            if (videoTitles == null || string.IsNullOrEmpty(savedFolderPath) || tempData == null)
            {
                // An empty folder path is rejected here too, with the same ArgumentNullException
                // as a null argument.
                throw new ArgumentNullException();
            }

            JobName = tempData.JobName;
            JobId = tempData.JobId;
            Source = "DvdImport";
            StartTime = tempData.StartTime;
            ReasonForCall = tempData.ReasonForCall;
            Description = tempData.Description;
            PrivateNote = tempData.PrivateNote;

            Customer = tempData.Customer;
            Inspector = tempData.Inspector;
            Location = tempData.Location;
            AbsoluteFolderPath = savedFolderPath;

            // The job database sits directly in the saved folder, beside the session folder.
            DatabaseFilePath = Path.Combine(savedFolderPath, WorkSpace.JobDbFileName);

            string segmentFolderName = StartTime.ToString("yyyy-MM-dd@hh-mm-ss").Replace('/', '-');
            string segmentAbsolutePath = Path.Combine(savedFolderPath, segmentFolderName);

            DirectoryEx.CreateDirectory(segmentAbsolutePath);

            var segment = new Segment(DatabaseItem.InvalidId, DatabaseItem.InvalidGuid, this, segmentFolderName, "DvdImport",
                "", "", "", "","","","","",StartTime,StartTime,DateTime.Now,"");

            CreateEntriesForVideoTitles(videoTitles, segment);
            // The segment is added to the job only after all its bookmarks have been created.
            Segments.Add(segment);
        }

        /// <summary>
        /// Given an enumerable of video titles and a segment, copies the video files into the segment
        /// and creates bookmarks for each.
        /// </summary>
        /// <param name="videoTitles">The list of video titles to copy from a DVD.</param>
        /// <param name="segment">the segment which will receive the copied video data and bookmarks</param>
        private void CreateEntriesForVideoTitles(IEnumerable<DvdVideoTitle> videoTitles, Segment segment)
        {
            string videoToolsDir = Path.Combine(Utilities.ApplicationPath, "VideoTools");
            // One transcoder serves every title and is disposed once all images are made.
            using (var transcoder = new Transcoder(videoToolsDir, Utilities.GetAppTempDirectoryPath()))
            {
                var newlyMovedVideoFiles = new List<string>();
                foreach (DvdVideoTitle title in videoTitles)
                {
                    string fileName = title.VobFile;
                    string destFileName = Path.GetFileName(fileName);
                    // Path.GetFileName returns null only for a null path, so titles without a VOB
                    // file are skipped.
                    if (destFileName == null) continue;
                    string absoluteDestPath = Path.Combine(segment.Path, destFileName);
                    // Several titles can point at the same VOB file. The file is moved and gets
                    // its thumbnail entry only the first time it appears. Marked times from later
                    // titles are still taken from the already moved copy at absoluteDestPath.
                    if (!newlyMovedVideoFiles.Contains(fileName))
                    {
                        // After this move the source path no longer holds the file. This is why
                        // the duplicate check keys on the original path rather than the
                        // destination.
                        File.Move(fileName, absoluteDestPath);
                        var bookmark = new Bookmark { Segment = segment, TimeStamp = StartTime};
                        string jpgDestName = Path.Combine(segment.Path, "image-" + Path.GetFileNameWithoutExtension(absoluteDestPath) + ".jpg");
                        // The thumbnail is the frame at 0 seconds, named after the video. For
                        // example, VTS_01_1.VOB gives image-VTS_01_1.jpg.
                        transcoder.CreateImageFromVideo(absoluteDestPath, jpgDestName, 0d);
                        var imageFileName = Path.GetFileName(jpgDestName);

                        bookmark.Priority = "Normal";
                        bookmark.Type = "Video";
                        bookmark.RelativeVideoFilePath = destFileName;
                        bookmark.RelativeImageFilePath = imageFileName;
                        
                        // add the actual video
                        newlyMovedVideoFiles.Add(fileName);
                        segment.AddBookmark(bookmark, false, true);
                    }
                    // add an image bookmark from the video at the requested timestamp
                    foreach (TimeSpan t in title.Bookmarks)
                    {
                        // A mark's timestamp is the job start plus its offset in the title. For
                        // example, a mark at 90.5 s is stamped StartTime + 90.5 s.
                        var bm = new Bookmark { Segment = segment, TimeStamp = StartTime.AddSeconds(t.TotalSeconds)};

                        string imageFullPath = Path.Combine(segment.Path, Utilities.GetNextFileName(segment.Path, "image", ".jpg"));
                        // Stills are cut from the moved file in the segment folder, so the move
                        // above must come first even for repeated titles.
                        transcoder.CreateImageFromVideo(absoluteDestPath, imageFullPath, t.TotalSeconds);
                        string imageFileName = Path.GetFileName(imageFullPath);

                        bm.Priority = "Normal";
                        bm.Type = "Image";
                        bm.RelativeVideoFilePath = destFileName;
                        bm.RelativeImageFilePath = imageFileName;

                        segment.AddBookmark(bm, false, true);
                    }
                }
            }
        }
    }
}
