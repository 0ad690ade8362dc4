/*
 * Builds a job from a comma-separated log file whose first line is a header holding the start
 * time, source and serial. The first constructor only describes an existing file; the second
 * creates a job folder, reads the header of an already described job, and adds one segment with a
 * bookmark naming the source file. Saving writes a mini job database only when the job can write
 * and has space.
 */
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    /// <summary>
    /// Reads and parses the headers of CSX files for importing.
    /// </summary>
    public sealed class DataLogJob : DatabaseJob
    {
        private const string fullDateFormat = "yyyyMMddHHmmss";
        private const int HeaderCount = 8;

        public string DataLogFileName { get; set; }
        public FileInfo DataLogFile { get; set; }

        public DataLogJob(FileInfo info)
        {
            // A missing file leaves every property unset, including DataLogFileName, which the
            // second constructor then rejects.
            if (!File.Exists(info.FullName))
            {
                return;
            }

            DataLogFileName = Path.GetFileNameWithoutExtension(info.Name);
            DataLogFile = info;

            ParseHeader(info.FullName);
            AbsoluteFolderPath = info.DirectoryName;
            JobFileName = info.Name;

            UniqueId = GuidUtility.Create(GuidUtility.UrlNamespace, info.Name);
        }

        public DataLogJob(string location, WorkSpace ws, DataLogJob job)
        {
            // Also hit when the source job was built from a missing file, since its
            // DataLogFileName is then unset.
            if (string.IsNullOrEmpty(location) || string.IsNullOrEmpty(job.DataLogFileName))
            {
                throw new ArgumentNullException();
            }

            if (!Directory.Exists(location))
            {
                DirectoryEx.CreateDirectory(location);
            }

            DistanceDisplayPrecision = Utilities.SystemData.Preferences.DecimalPrecision;
            DistanceDisplayUnits = Utilities.SystemData.Preferences.DisplayUnits;
            SortType = Utilities.SystemData.Preferences.BookmarkSortingType;
            // Defaults are applied before the header is parsed, so the parsed StartTime, Source
            // and Serial replace them.
            Utilities.SetJobDefaults(this);

            //Copy header data
            ParseHeader(job.DataLogFile.FullName);

            WorkSpace = ws;
            AbsoluteFolderPath = location;

            string newSegmentName = StartTime.ToString("yyyy-MM-dd@hh-mm-ss").Replace('/', '-');
            // The segment starts and ends at the header's start time and is named from it.
            Segment segment = new Segment(DatabaseItem.InvalidId, Guid.NewGuid(), this, newSegmentName, "", "", "", "", "", "", "", "", "",
                StartTime, StartTime, DateTime.Now, "");

            segment.AddNewMapBookmark(job.DataLogFile.Name, BookmarkSource.OriginalJob, StartTime);
            Segments.Add(segment);

            if (!Directory.Exists(segment.Path))
            {
                Directory.CreateDirectory(segment.Path);
            }

            // Set after WorkSpace is assigned because the file name comes from it.
            DatabaseFilePath = Path.Combine(location, WorkSpace.JobDbFileName);

            // Derived from the source file name, the same input the first constructor uses.
            UniqueId = GuidUtility.Create(GuidUtility.UrlNamespace, job.DataLogFile.Name);
        }

        private void ParseHeader(string fileName)
        {
            try
            {
                String header;
                using (StreamReader reader = new StreamReader(fileName))
                {
                    // Only the first line is read.
                    header = reader.ReadLine();
                }

                //return if no header
                if (string.IsNullOrEmpty(header))
                {
                    return;
                }

                List<string> items = header.Split(',').ToList();

                //return if not valid
                if (items.Count < HeaderCount)
                {
                    return;
                }

                CultureInfo provider = CultureInfo.InvariantCulture;
                // Field 3 supplies the eight-digit date and field 2 the six-digit time, joined in
                // that order to match fullDateFormat.
                var dateFormat = $"{items[3]}{items[2]}";
                // If parsing throws, Source and Serial are not set either; the catch below leaves
                // all values as they were.
                var startTime = DateTime.ParseExact(dateFormat, fullDateFormat, provider);
                StartTime = startTime;
                Source = items[4];
                Serial = items[5];
            }
            catch (Exception)
            {

            }
        }

        public override void Save()
        {
            JobConnector cnn = new JobConnector(DatabaseFilePath, false);
            // When either check fails the save is skipped without any error.
            if (HasWriteAccess && HasSpaceAvailable)
            {
                cnn.SaveJobsMiniDb(this);
            }
        }
    }
}
