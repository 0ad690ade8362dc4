/*
 * Writes frame records to an XML file and reads them back for lookups by frame number.
 * CreateDataFile emits a video root with one frame element per VideoFrame, carrying frameNo,
 * frameType and count attributes. An instance must first run Load, which blanks a stray namespace
 * attribute near the file start, parses the frames and sorts them by number. GetCount,
 * GetFrameData and GetCountRange then read that sorted list, while VideoFrame turns each
 * attribute's text into a number.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common.Data
{
    public class VideoDataFile
    {
        /// <summary>
        /// Logs and returns false when opening or writing fails; FileMode.Create truncates an
        /// existing file, so a failure after opening can leave a partial file behind.
        /// </summary>
        public static bool CreateDataFile(ReadOnlyCollection<VideoFrame> frames, string filePath, bool resetFrames)
        {
            bool success = true;
            FileStream stream = null;
            try
            {
                stream = new FileStream(filePath, System.IO.FileMode.Create);
                XmlTextWriter xmlWriter = new XmlTextWriter(stream, Encoding.UTF8);
                xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\"");
                
                xmlWriter.WriteStartElement("video");
                
                // allow for frame numbers to be reset to start from 0
                if(resetFrames)
                {
                    int previousFrameNumber = 0;
                    int frameNumberOut = 0;
                    for(int i = 0; i < frames.Count; i++)
                    {
                        VideoFrame frame = frames[i];
                        // Adding the gap from the previous input frame makes each output number
                        // equal to its frame number minus the first frame's: inputs 100, 103, 110
                        // come out as 0, 3, 10.
                        int diff = frame.FrameNumber - previousFrameNumber;

                        // The first frame sets the zero origin.
                        if(i == 0)
                        {
                            frameNumberOut = 0;
                        }
                        else
                        {
                            frameNumberOut += diff;
                        }

                        xmlWriter.WriteStartElement("frame");
                        xmlWriter.WriteAttributeString("frameNo", frameNumberOut.ToString());
                        xmlWriter.WriteAttributeString("frameType", frame.FrameTypeString);
                        xmlWriter.WriteAttributeString("count", frame.CountString);
                        xmlWriter.WriteEndElement();

                        previousFrameNumber = frame.FrameNumber;
                    }

                }
                else
                {
                    foreach(VideoFrame frame in frames)
                    {
                        xmlWriter.WriteStartElement("frame");
                        // Unlike the reset branch, this writes the frame number text as it was
                        // stored, even if it never parsed as a number.
                        xmlWriter.WriteAttributeString("frameNo", frame.FrameNumberString);
                        xmlWriter.WriteAttributeString("frameType", frame.FrameTypeString);
                        xmlWriter.WriteAttributeString("count", frame.CountString);
                        xmlWriter.WriteEndElement();
                    }
                }

                xmlWriter.WriteEndElement();

                xmlWriter.Flush();
                stream.Flush();
            }
            catch (Exception x)
            {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Recording, "VideoDataFile");
                logger.CreateLogEntry(x, "CreateDataFile", "Error occurred creating frame data file at " + filePath, string.Empty);
                success = false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return success;
        }

        private bool m_isLoaded;
        private readonly string m_filePath;
        private XDocument m_xmlDoc;
        /// <summary>
        /// Sorted by ascending frame number once loaded; null until Load succeeds or ClearData
        /// runs.
        /// </summary>
        private List<VideoFrame> m_frames;
        /// <summary>
        /// Holds the highest frame number in the file, not the count of frame elements; with frames
        /// 0 to 250 it is 250.
        /// </summary>
        private int m_numberOfFrames;

        public int TotalNumberOfFrames
        {
            get { return m_numberOfFrames; }
        }

        /// <summary>
        /// Both bounds are exclusive: a range of 10 to 20 returns frames 11 through 19, in frame
        /// number order.
        /// </summary>
        public ReadOnlyCollection<VideoFrame> GetFrameData(int startFrameNumber, int endFrameNumber)
        {
            IEnumerable<VideoFrame> frames = from frame in m_frames
                                             where frame.FrameNumber < endFrameNumber && frame.FrameNumber > startFrameNumber
                                             select frame;

            return new ReadOnlyCollection<VideoFrame>(frames.ToList());
        }

        public VideoDataFile(string filePath)
        {
            m_filePath = filePath;
        }

        public bool IsLoaded
        {
            get { return m_isLoaded; }
        }

        public IEnumerable<VideoFrame> Frames
        {
            get
            {
                return m_frames;
            }
        }

        /// <summary>
        /// Remembers the last GetCount request, its answer and the index of the last frame at or
        /// before it, so requests that move forward resume the scan instead of starting at index 0.
        /// </summary>
        private long? _cachedFrameNumber;
        private int _cachedFrameIndex;
        private double _cachedCount;

        /// <summary>
        /// Returns the count of the last frame numbered at or before frameNumber, 0 when nothing is
        /// loaded, INVALID_COUNT for an empty list. With frames 10 (5.0), 20 (7.5) and 30 (9.0),
        /// asking for 25 gives 7.5 and caches index 1; asking for 28 next resumes at index 1 and
        /// again gives 7.5.
        /// </summary>
        public double GetCount(long frameNumber)
        {
            if (m_isLoaded)
            {
                int numberOfFrames = m_frames.Count;
                double closestCount = VideoFrame.INVALID_COUNT;

                if (numberOfFrames == 0) //no data 
                {
                    return VideoFrame.INVALID_COUNT;
                }
                
                int startIndex = 0;
                if (_cachedFrameNumber != null)
                {
                    long cachedVal = (long) _cachedFrameNumber;

                    if (frameNumber == cachedVal)
                    {
                        return _cachedCount;
                    }

                    if (frameNumber > cachedVal)
                    {
                        closestCount = _cachedCount;
                        startIndex = _cachedFrameIndex;
                    }
                    else
                    {
                        // A request behind the cached one cannot reuse the scan position, so the
                        // cache is dropped and the scan starts over from the first frame.
                        startIndex = 0;
                        _cachedFrameNumber = null;
                        _cachedFrameIndex = 0;
                        _cachedCount = 0;
                    }
                }

                for(int i = startIndex; i < numberOfFrames; i++)
                {
                    long frameNum = m_frames[i].FrameNumber;
                    // The list is sorted, so the first frame past the target ends the search.
                    if (frameNum > frameNumber)
                        break;
                    
                    closestCount = m_frames[i].CountInCentimeters;
                    _cachedFrameIndex = i;
                }

                // The target lies before the first frame, as when asking for 5 in the example
                // above: the result is 0 if that first frame has a valid count and stays
                // INVALID_COUNT otherwise.
                if (closestCount == VideoFrame.INVALID_COUNT && m_frames[0].FrameNumber > frameNumber)
                {
                    if(m_frames[0].IsCountValid())
                        closestCount = 0;
                    _cachedFrameIndex = 0;
                }

                _cachedFrameNumber = frameNumber;
                _cachedCount = closestCount;
                return closestCount;
            }

            return 0;
        }

        /// <summary>
        /// Does no parsing while IsLoaded is true, and leaves IsLoaded false when write access
        /// cannot be confirmed, the file is missing or empty, or the namespace cleanup fails.
        /// Errors from XDocument.Load or a frame missing one of its three attributes are not caught
        /// here.
        /// </summary>
        public void Load()
        {
            UserFileAccessRights accessRight = null;
            try
            {
                accessRight = new UserFileAccessRights(m_filePath);
            }
            catch (Exception)
            {
                accessRight = null;
            }
            if (accessRight == null || accessRight.canWrite() == false)
            {
                return;
            }

            if (!m_isLoaded && File.Exists(m_filePath))
            {
                m_isLoaded = false;

                FileInfo fileInfo = new FileInfo(m_filePath);
                if (fileInfo.Length <= 0)
                {
                    ClassLogger logger = new ClassLogger(LoggingLibrary.Recording, "VideoDataFile");
                    logger.CreateLogEntry(ErrorSeverity.Debug, "Load", "Data file was empty " + m_filePath, string.Empty);
                }
                else
                {
                    // The cleanup must run first: with a default namespace on the root, the frame
                    // elements would sit in that namespace and Descendants("frame") would find
                    // none.
                    if (cleanErrantXmlns())
                    {
                        m_xmlDoc = XDocument.Load(m_filePath);

                        IEnumerable<VideoFrame> listOfFrames = from frame in m_xmlDoc.Descendants("frame")
                                                                select new VideoFrame
                                                                {
                                                                    FrameNumberString = frame.Attribute("frameNo").Value,
                                                                    FrameTypeString = frame.Attribute("frameType").Value,
                                                                    CountString = frame.Attribute("count").Value,
                                                                };
                        // Sorting by frame number is what lets GetCount stop its scan early and
                        // lets LastOrDefault() give the highest frame number.
                        listOfFrames = listOfFrames.OrderBy(i => i.FrameNumber);

                        VideoFrame tempStopFrame = listOfFrames.LastOrDefault();
                        m_frames = listOfFrames.ToList();
                        m_numberOfFrames = tempStopFrame == null ? 0 : tempStopFrame.FrameNumber;

                        m_isLoaded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Both values are 0 when nothing is loaded or the list is empty. A frame with an invalid
        /// count reports Int32.MaxValue, so any such frame becomes the maximum.
        /// </summary>
        public void GetCountRange(out double minimumCount, out double maximumCount)
        {
            maximumCount = 0;
            minimumCount = 0;

            if (m_isLoaded && m_frames.Count() > 0)
            {
                IEnumerable<VideoFrame> sortedFrames = m_frames.OrderBy(frame => frame.CountInCentimeters);
                minimumCount = sortedFrames.First().CountInCentimeters;
                maximumCount = sortedFrames.Last().CountInCentimeters;
            }
        }

        /// <summary>
        /// Returns true when the file head was read, whether or not the attribute was found, and
        /// false on any I/O error, which stops Load. Only the first occurrence within the first 300
        /// characters is handled.
        /// </summary>
        private bool cleanErrantXmlns()
        {
            // clean the file of the erroneous ActionCam bogus xml name space attribute
            const string spuriousString = "xmlns=\"www.taldavo.com\"";

            FileStream stream = null;
            bool success = true;
            try
            {
                int lenOfStringToRemove = spuriousString.Length;
                char[] headBuf = new char[300];
                stream = new FileStream(m_filePath, System.IO.FileMode.Open);
                StreamReader stmRdr = new StreamReader(stream);
                int charsRead = stmRdr.Read(headBuf, 0, 300);
                string headStr = new string(headBuf, 0, charsRead);
                if (headStr.Contains(spuriousString))
                {
                    int foundAt = headStr.IndexOf(spuriousString);
                    // blank out the offending chars
                    for (int i = foundAt; i < foundAt + lenOfStringToRemove; i++)
                    {
                        headBuf[i] = ' ';
                    }
                    // The spaces match the removed text in length, so the head is rewritten in
                    // place from the file start without shifting anything after it.
                    stream.Seek(0, SeekOrigin.Begin);
                    StreamWriter stmWtr = new StreamWriter(stream);
                    stmWtr.Write(headBuf, 0, charsRead);
                    stmWtr.Flush();
                }
            }
            catch
            {
                success = false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return success;
        }
        
        /// <summary>
        /// Marks the file unloaded and empties the list, so queries see no frames and the next Load
        /// parses the file again.
        /// </summary>
        public void ClearData()
        {
            m_isLoaded = false;
            m_frames = new List<VideoFrame>();
        }
    }

    /// <summary>
    /// Holds one frame record; the string setters parse their text, and text that does not parse
    /// leaves the numeric field unchanged.
    /// </summary>
    public class VideoFrame
    {
        public static int INVALID_COUNT = Int32.MaxValue;
        private string m_countString;
        private int m_frameNumber;
        private string m_frameNumberString;

        public string FrameNumberString
        {
            get { return m_frameNumberString; }
            set
            {
                m_frameNumberString = value;
                int num;
                // On failure FrameNumber keeps its previous value, 0 for a new frame, while
                // FrameNumberString still returns the text given.
                if (!string.IsNullOrEmpty(m_frameNumberString) &&
                    Int32.TryParse(m_frameNumberString, out num))
                {
                    m_frameNumber = num;
                }
            }
        }

        public int FrameNumber
        {
            get { return m_frameNumber; }
        }

        public string FrameTypeString
        {
            get; 
            set;
        }

        private double m_count = INVALID_COUNT;
        public double CountInCentimeters
        {
            get
            {
                if (!IsCountValid())
                    return Int32.MaxValue;

                return m_count;
            }   
        }

        public bool IsCountValid()
        {
            return m_count != INVALID_COUNT;
        }

        public string CountString
        {
            get
            {
                if (!IsCountValid())
                    return "---";
                return m_countString;
            } 
            set
            {
                m_countString = value;

                double num;
                // Parsing uses the invariant culture with thousands separators allowed, so
                // "1,234.5" becomes 1234.5 whatever the machine's locale.
                if (!string.IsNullOrEmpty(m_countString) && Double.TryParse(m_countString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out num))
                {
                    m_count = num;
                }
            }
        }
    }
}
