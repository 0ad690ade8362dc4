using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Video
{
    /// <summary>
    /// Copies the titles of a video DVD (VIDEO_TS) into a folder: each title set's VOB files are joined
    /// into one file, and every title (program chain) of the set becomes a DvdVideoTitle of that file
    /// whose bookmarks are the start times of its chapters after the first, read from the set's IFO.
    /// Runs on a thread of its own and reports through OnStatusChanged.
    /// </summary>
    public class DvdRipper
    {
        public enum DvdRipperStatus
        {
            Ripping,
            Complete,
            Cancelled,
            Error
        }

        public class DvdRipperStatusChangedEventArgs : EventArgs
        {
            public DvdRipperStatus Status { get; set; }
            public int NumberOfTitles { get; set; }
            public int CurrentTitleNumber { get; set; }
            public int PercentDoneCurrentTitle { get; set; }
        }

        public delegate void DvdRipperStatusChanged(object sender, DvdRipperStatusChangedEventArgs args);

        public event DvdRipperStatusChanged OnStatusChanged;

        private const int SectorSize = 2048;
        private readonly List<DvdVideoTitle> _videoTitles = new List<DvdVideoTitle>();
        private volatile bool _cancel;

        public List<DvdVideoTitle> VideoTitles
        {
            get { return _videoTitles; }
        }

        public Exception Error { get; private set; }

        /// <summary>The video tools folder of the program; the copy itself needs no tool.</summary>
        public string ToolsFolder { get; private set; }

        public void SetToolsFolder(string toolsFolder)
        {
            ToolsFolder = toolsFolder;
        }

        /// <summary>Starts the copy; mainTitleOnly keeps only the title set of the longest title.</summary>
        public void RipDvdContents(string discRoot, string outputFolder, bool mainTitleOnly)
        {
            _cancel = false;
            Error = null;
            _videoTitles.Clear();
            new Thread(() => Rip(discRoot, outputFolder, mainTitleOnly)) { IsBackground = true, Name = "DvdRipper" }.Start();
        }

        public void CancelRip()
        {
            _cancel = true;
        }

        private void Rip(string discRoot, string outputFolder, bool mainTitleOnly)
        {
            try
            {
                string videoTs = Path.Combine(discRoot, "VIDEO_TS");
                var sets = new List<KeyValuePair<int, List<TimeSpan[]>>>();
                foreach (string ifo in Directory.GetFiles(videoTs, "VTS_*_0.IFO").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    sets.Add(new KeyValuePair<int, List<TimeSpan[]>>(int.Parse(Path.GetFileName(ifo).Substring(4, 2)), ReadTitles(ifo)));
                }
                if (mainTitleOnly && sets.Count > 1)
                {
                    sets = sets.OrderByDescending(s => s.Value.Select(t => t[t.Length - 1]).DefaultIfEmpty(TimeSpan.Zero).Max()).Take(1).ToList();
                }

                for (int i = 0; i < sets.Count; i++)
                {
                    string[] vobs = Directory.GetFiles(videoTs, string.Format("VTS_{0:00}_*.VOB", sets[i].Key))
                                             .Where(f => !f.EndsWith("_0.VOB", StringComparison.OrdinalIgnoreCase))
                                             .OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
                    string output = Path.Combine(outputFolder, string.Format("VTS_{0:00}.VOB", sets[i].Key));
                    if (!CopyJoined(vobs, output, i + 1, sets.Count))
                    {
                        Raise(DvdRipperStatus.Cancelled, sets.Count, i + 1, 0);
                        return;
                    }
                    foreach (TimeSpan[] title in sets[i].Value)
                    {
                        var videoTitle = new DvdVideoTitle(output);
                        // The last time is the title's length; the first chapter starts with the title.
                        videoTitle.Bookmarks.AddRange(title.Skip(1).Take(title.Length - 2));
                        _videoTitles.Add(videoTitle);
                    }
                }
                Raise(DvdRipperStatus.Complete, sets.Count, sets.Count, 100);
            }
            catch (Exception ex)
            {
                Error = ex;
                Raise(DvdRipperStatus.Error, 0, 0, 0);
            }
        }

        private bool CopyJoined(string[] vobs, string output, int titleNumber, int titleCount)
        {
            long total = Math.Max(1, vobs.Sum(v => new FileInfo(v).Length));
            long done = 0;
            var buffer = new byte[64 * SectorSize];
            Raise(DvdRipperStatus.Ripping, titleCount, titleNumber, 0);
            using (var target = new FileStream(output, FileMode.Create, FileAccess.Write))
            {
                foreach (string vob in vobs)
                {
                    using (var source = new FileStream(vob, FileMode.Open, FileAccess.Read))
                    {
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (_cancel)
                            {
                                return false;
                            }
                            target.Write(buffer, 0, read);
                            done += read;
                            Raise(DvdRipperStatus.Ripping, titleCount, titleNumber, (int)(done * 100 / total));
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The titles (program chains) of a title set: for each, the start of every chapter (program) and,
        /// last, the title's length. VTS_PGCI is at the sector named at 0xCC; a chain lists its programs'
        /// first cells at the offset in 0xE6 and its cells' playing times (BCD) at the offset in 0xE8.
        /// </summary>
        private static List<TimeSpan[]> ReadTitles(string ifoFile)
        {
            byte[] ifo = File.ReadAllBytes(ifoFile);
            int pgci = (int)ReadUInt32(ifo, 0xCC) * SectorSize;
            int chainCount = ReadUInt16(ifo, pgci);
            var titles = new List<TimeSpan[]>();
            for (int c = 0; c < chainCount; c++)
            {
                int pgc = pgci + (int)ReadUInt32(ifo, pgci + 8 + c * 8 + 4);
                int programs = ifo[pgc + 2];
                int cells = ifo[pgc + 3];
                int programMap = pgc + ReadUInt16(ifo, pgc + 0xE6);
                int cellTable = pgc + ReadUInt16(ifo, pgc + 0xE8);

                var cellStarts = new TimeSpan[cells + 1];
                for (int cell = 0; cell < cells; cell++)
                {
                    cellStarts[cell + 1] = cellStarts[cell] + ReadBcdTime(ifo, cellTable + cell * 24 + 4);
                }
                var marks = new TimeSpan[programs + 1];
                for (int p = 0; p < programs; p++)
                {
                    marks[p] = cellStarts[Math.Min(cells, Math.Max(1, (int)ifo[programMap + p]) - 1)];
                }
                marks[programs] = cellStarts[cells];
                titles.Add(marks);
            }
            return titles;
        }

        private static TimeSpan ReadBcdTime(byte[] data, int offset)
        {
            Func<byte, int> bcd = b => (b >> 4) * 10 + (b & 0x0F);
            double fps = (data[offset + 3] >> 6) == 1 ? 25 : 30000 / 1001.0;
            return new TimeSpan(bcd(data[offset]), bcd(data[offset + 1]), bcd(data[offset + 2]))
                   + TimeSpan.FromSeconds(bcd((byte)(data[offset + 3] & 0x3F)) / fps);
        }

        private static int ReadUInt16(byte[] data, int offset)
        {
            return (data[offset] << 8) | data[offset + 1];
        }

        private static uint ReadUInt32(byte[] data, int offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }

        private void Raise(DvdRipperStatus status, int titles, int current, int percent)
        {
            var handler = OnStatusChanged;
            if (handler != null)
            {
                handler(this, new DvdRipperStatusChangedEventArgs { Status = status, NumberOfTitles = titles, CurrentTitleNumber = current, PercentDoneCurrentTitle = percent });
            }
        }
    }
}
