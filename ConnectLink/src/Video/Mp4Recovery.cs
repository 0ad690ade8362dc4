using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common.Video
{
    /// <summary>
    /// Repairs damaged recordings by writing their streams anew into a fresh container with the video
    /// tool (ffmpeg through Transcoder, set up by AppLauncher), which rebuilds the file's index; the
    /// repaired file then takes the place of the damaged one.
    /// </summary>
    public static class Mp4Recovery
    {
        /// <summary>
        /// A recording that was not finished cleanly: a file named in the "recstat" file of its job or
        /// session folder (StatLocation).
        /// </summary>
        public class RepairFile
        {
            public RepairFile(string inputFile, string statLocation)
            {
                InputFile = inputFile;
                StatLocation = statLocation;
            }

            public string InputFile { get; private set; }

            public string StatLocation { get; private set; }

            public string Name
            {
                get { return Path.GetFileName(InputFile); }
            }
        }

        private static readonly ClassLogger Logger = new ClassLogger(LoggingLibrary.ConnectLink, "Mp4Recovery");

        /// <summary>
        /// The recordings named in the recstat file of a folder, one a line, as a path relative to that
        /// folder or a full one; names of files that are gone are left out.
        /// </summary>
        public static IEnumerable<RepairFile> GetRepairFiles(string statLocation)
        {
            string recstat = Path.Combine(statLocation, "recstat");
            if (!File.Exists(recstat))
            {
                return Enumerable.Empty<RepairFile>();
            }
            return File.ReadAllLines(recstat)
                       .Select(line => line.Trim())
                       .Where(line => line.Length > 0)
                       .Select(line => Path.Combine(statLocation, line))
                       .Where(File.Exists)
                       .Distinct(StringComparer.OrdinalIgnoreCase)
                       .Select(path => new RepairFile(path, statLocation))
                       .ToList();
        }

        /// <summary>The repaired copy is written beside the damaged file, so it needs the file's size again.</summary>
        public static long GetSpaceNeeded(RepairFile file)
        {
            return File.Exists(file.InputFile) ? new FileInfo(file.InputFile).Length : 0;
        }

        public static long GetSpaceAvailable(RepairFile file)
        {
            return Utilities.GetFreeSpace(new DirectoryInfo(Path.GetDirectoryName(Path.GetFullPath(file.InputFile))));
        }

        /// <summary>True when the file was rewritten; on failure the damaged file stays as it was.</summary>
        public static bool RecoverFile(RepairFile file)
        {
            string input = file.InputFile;
            string repaired = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(input)),
                                           Path.GetFileNameWithoutExtension(input) + "_repaired" + Path.GetExtension(input));
            try
            {
                if (!File.Exists(input))
                {
                    return false;
                }
                using (var transcoder = new Transcoder())
                {
                    if (transcoder.Transcode(input, repaired, Transcoder.FormatType.VideoCodec_Copy) != 0 ||
                        !File.Exists(repaired) || new FileInfo(repaired).Length == 0)
                    {
                        FileEx.TryDelete(repaired, false);
                        return false;
                    }
                }
                Utilities.RemoveReadOnly(input);
                File.Delete(input);
                File.Move(repaired, input);
                return true;
            }
            catch (Exception ex)
            {
                Logger.CreateLogEntry(ex, "RecoverFile", "Repair of " + input + " failed", ex.Message);
                FileEx.TryDelete(repaired, false);
                return false;
            }
        }
    }
}
