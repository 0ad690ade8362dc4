/*
 * Shared DirectShow helpers for player classes that build filter graphs through a caller's
 * IGraphBuilder. They add encoder, decoder, source and demultiplexer filters, find pins by
 * direction and major media type, and connect a source filter's first output pin to a demuxer's
 * first input pin. A source filter from one of the source helpers and a demuxer from SetupDemux
 * are the two filters HookSourceToDemuxer expects. HRESULTs are checked and messages logged
 * through one per-instance logger, and PropertyChanged is raised for data binding.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using DirectShowLib;
using TaldaVo.ConnectLink.Common;
using TaldaVo.Common;
using FormatType = TaldaVo.ConnectLink.Common.Video.Transcoder.FormatType;
using TaldaVo.DirectShowFilters;
using System.ComponentModel;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    public abstract class DirectShowUtilBase : DependencyObject,  INotifyPropertyChanged
    {
        /// <summary>
        /// Created once per instance with the subclass's class name, and used by CheckDsReturnValue
        /// and both CreateLogEntry overloads.
        /// </summary>
        private readonly ClassLogger m_logger;

        protected DirectShowUtilBase(LoggingLibrary loggingLibrary, string className)
        {
            m_logger = new ClassLogger(loggingLibrary, className);
        }

        protected IBaseFilter AddFfdShowEncoderToGraph(IGraphBuilder graphBuilder)
        {
            // The filter is looked up by friendly name within the video compressor category and
            // returned without the null check that addFilter applies.
            var encoderFilter = FilterGraphTools.AddFilterByName(graphBuilder, FilterCategory.VideoCompressorCategory,
                "ffdshow video encoder");

            return encoderFilter;
        }

        protected IBaseFilter AddFfdShowDecoderToGraph(IGraphBuilder graphBuilder)
        {
            IBaseFilter encoderFilter;
            // The decoder is created from a fixed CLSID rather than found by friendly name.
            var ffdShowCLSID = new Guid("{04FE9017-F873-410E-871E-AB91661A4EF7}");
 
            encoderFilter = FilterGraphTools.AddFilterFromClsid(graphBuilder, ffdShowCLSID,
                "ffdshow Video Decoder");
           
            return encoderFilter;
        }

        protected IBaseFilter AddMpeg3EncoderToGraph(IGraphBuilder graphBuilder)
        {
            var mp3Encoder = FilterGraphTools.AddFilterByName(graphBuilder, FilterCategory.AudioCompressorCategory,
                "MPEG Layer-3");

            return mp3Encoder;
        }

        protected IBaseFilter AddSourceFilterToGraph(string methodName,IGraphBuilder graphBuilder, string filePath)
        {
            IBaseFilter source;
          
            // The graph builder chooses the source filter for the file itself; the second argument
            // is only the name the new filter gets in the graph.
            graphBuilder.AddSourceFilter(filePath, "File Source (Async.)", out source);
           
            return source;
        }

        protected IBaseFilter AddMicrosoftSourceFilterToGraph(string methodName, IGraphBuilder graphBuilder, string filePath)
        {
           IBaseFilter source;
           // A specific source filter is created by CLSID, so unlike AddSourceFilter the file is
           // not loaded automatically and must be loaded through IFileSourceFilter.
           Guid MicrosoftSourceFilter = new Guid("{E436EBB5-524F-11CE-9F53-0020AF0BA770}");
           
           source = FilterGraphTools.AddFilterFromClsid(graphBuilder, MicrosoftSourceFilter, "HQ File Source");

          
           // Load runs only when creation succeeded; the null media type lets the filter work out
           // the type from the file.
           if (source != null)
           {
               ((IFileSourceFilter)source).Load(filePath, null);
           }

           return source;
        }

        protected IBaseFilter AddAudioAlawEncoderToGraph(IGraphBuilder graphBuilder)
        {
            // Returned without the null check that addFilter applies.
            return FilterGraphTools.AddFilterByName(graphBuilder, FilterCategory.AudioCompressorCategory, "CCITT A-Law");
           
        }

        protected IPin GetOutputAudioPin(IBaseFilter filter)
        {
            return GetOutputPin(filter, MediaType.Audio);
        }

        protected IPin GetOutputVideoPin(IBaseFilter filter)
        {
            return GetOutputPin(filter, MediaType.Video);
        }

        protected IPin GetInputAudioPin(IBaseFilter filter)
        {
            return GetInputPin(filter, MediaType.Audio);
        }

        protected IPin GetInputVideoPin(IBaseFilter filter)
        {
            return GetInputPin(filter, MediaType.Video);
        }

        protected IPin GetOutputPin(IBaseFilter filter, Guid pinType)
        {
            return getPin(filter, pinType, PinDirection.Output);
        }

        protected IPin GetInputPin(IBaseFilter filter, Guid pinType)
        {
            return getPin(filter, pinType, PinDirection.Input);
        }

        /// <summary>
        /// Takes the first pin in the given direction whatever media types it offers.
        /// </summary>
        protected IPin GetGenericPin(IBaseFilter filter, PinDirection direction)
        {
            return  DsFindPin.ByDirection(filter,direction, 0);
            
        }

        /// <summary>
        /// Walks the pins of one direction by index and reads only the first media type each pin's
        /// enumerator offers, stopping at the first pin whose major type matches. Pins that don't
        /// match are released; null is returned when none match, otherwise the caller holds the
        /// matching pin's reference. Example: a splitter with output pin 0 video and pin 1 audio,
        /// asked for Audio, rejects and releases pin 0, then breaks at pin 1 and returns it.
        /// </summary>
        private IPin getPin(IBaseFilter filter, Guid pinType, PinDirection direction)
        {
            int index = 0;
            IPin retPin;
            // IEnumMediaTypes.Next fills a caller-supplied array, so a one-element array is used
            // to fetch a single type.
            AMMediaType[] mediaType = new AMMediaType[1];
            IEnumMediaTypes mediaTypeEnum = null;


            try
            {
                retPin = DsFindPin.ByDirection(filter, direction, index++);

                while (retPin != null)
                {

                    var hr = retPin.EnumMediaTypes(out mediaTypeEnum);
                    CheckDsReturnValue("GetInputPin", hr);
                    mediaTypeEnum.Reset();
                    hr = mediaTypeEnum.Next(1, mediaType, IntPtr.Zero);
                    // Next returns 0 (S_OK) only when it fetched a type; a pin that offers no
                    // media types returns a nonzero code and is skipped.
                    if (hr == 0 && mediaType[0].majorType == pinType)
                    {
                        break;
                    }

                    //release com object for current pin
                    Marshal.ReleaseComObject(retPin);
                    retPin = DsFindPin.ByDirection(filter, direction, index++);
                }


            }
            finally
            {
                if (mediaType != null)
                {
                    // Frees the format block of the media type fetched by the last Next call.
                    DsUtils.FreeAMMediaType(mediaType[0]);
                }

                if (mediaTypeEnum != null)
                {
                    Marshal.ReleaseComObject(mediaTypeEnum);    
                }
            }

            return retPin;
        }

        /// <summary>
        /// Connects pin 0 of each filter, so it assumes a single-output source and a single-input
        /// demuxer; IGraphBuilder.Connect may insert intermediate filters when the pins cannot
        /// connect directly.
        /// </summary>
        protected void HookSourceToDemuxer(IGraphBuilder graphBuilder, IBaseFilter fileSource, IBaseFilter demuxer)
        {
            IPin outPin, inPin;
            int hr;
            FilterInfo filterInfo;

            // Filter names are read first only so the error messages can name the filters
            // involved.
            hr = fileSource.QueryFilterInfo(out filterInfo);
            CheckDsReturnValue("hookSourceToDemuxer", hr);
            string fileSourceName = filterInfo.achName;

            hr = demuxer.QueryFilterInfo(out filterInfo);
            CheckDsReturnValue("hookSourceToDemuxer", hr);
            string demuxerName = filterInfo.achName;

            outPin = DsFindPin.ByDirection(fileSource,PinDirection.Output, 0);
            if (outPin == null)
            {
                throw new Exception("unable to get output pin on file source filter "  + fileSourceName);
            }

            inPin = DsFindPin.ByDirection(demuxer,  PinDirection.Input, 0);
            if (inPin == null)
            {
                throw new Exception(string.Format("unable to get input pin on {0} filter", demuxerName));
            }

            hr = graphBuilder.Connect(outPin, inPin);

            // Only negative HRESULTs are failures, so positive success codes are accepted; a
            // failure is reported as eight hex digits.
            if (hr < 0)
            {
                throw new Exception(string.Format("unable to hook {0} output pin (file source) to {1} (demuxer) input pin.  HRESULT={2:X8}", fileSourceName, demuxerName,hr));
            }

           Marshal.ReleaseComObject(outPin);
            Marshal.ReleaseComObject(inPin);

        }



        /// <summary>
        /// Returns null for S263, FLV1, S263_FLAC, unknown formats, and FLASH files whose extension
        /// is not listed, so callers must handle a graph without a demuxer.
        /// </summary>
        protected IBaseFilter SetupDemux(IGraphBuilder graphBuilder, string fileExtension,FormatType formatType)
        {
            // Example: MPEG4 with ".AVI" lowercases to ".avi", contains "avi", and gets the AVI
            // Splitter; FLASH with ".AVI" matches no case label and returns null.
            IBaseFilter demuxer = null;

            switch (formatType)
            {

                case FormatType.MP4_PLAYER:
                case FormatType.MPEG4:
                    // Contains matches "avi" anywhere in the extension string, not only an exact
                    // ".avi".
                    if (fileExtension.ToLower().Contains("avi"))
                    {
                        demuxer = addFilter(graphBuilder, FilterCategory.LegacyAmFilterCategory, "AVI Splitter");
                    }
                    else
                    {
                        // The demultiplexor is created directly as a COM class and added under a
                        // fixed name, bypassing addFilter's lookup, null check and log entry.
                        demuxer = (IBaseFilter)new Mpeg4DemultiplexorClass();
                        graphBuilder.AddFilter(demuxer, "TaldaVo Mpeg4 Demultiplexor");

                    }
                    break;
                case FormatType.FLAC_PLAYER:
                    demuxer = addFilter(graphBuilder, FilterCategory.LegacyAmFilterCategory, "AVI Splitter");
                    break;
                case FormatType.H_264:
                    demuxer = addFilter(graphBuilder, FilterCategory.LegacyAmFilterCategory, "AVI Splitter");
                    break;
                case FormatType.MPEG2:
                    demuxer = addFilter(graphBuilder, FilterCategory.LegacyAmFilterCategory, "MPEG-2 Demultiplexer");
                    break;
                case FormatType.FLASH:
                    // Matching here is exact and case-sensitive, and the extension must include
                    // its leading dot.
                    switch (fileExtension)
                    {
                        case ".avi":
                            demuxer = addFilter(graphBuilder, FilterCategory.LegacyAmFilterCategory, "AVI Splitter");
                            break;
                        case ".vob":
                        case ".mpg":
                            demuxer = addFilter(graphBuilder, FilterCategory.LegacyAmFilterCategory, "MPEG-2 Demultiplexer");
                            break;
                        case ".flv":
                            demuxer = addFilter(graphBuilder, FilterCategory.LegacyAmFilterCategory, "FLV Splitter");
                            break;

                    }
                    break;
                case FormatType.S263:
                    break;
                case FormatType.FLV1:
                    break;
                case FormatType.S263_FLAC:
                    break;
                default:
                    break;
            }

            return demuxer;
        }

        /// <summary>
        /// Throws when the named filter isn't found in the category, so SetupDemux never returns
        /// null for a format it maps to a named filter.
        /// </summary>
        private IBaseFilter addFilter(IGraphBuilder graphBuilder, Guid category, string name)
        {
            var filter = FilterGraphTools.AddFilterByName(graphBuilder, category, name);

            if (filter == null)
            {
                throw new Exception(string.Format("unable to add {0} filter", name));
            }

            CreateLogEntry(ErrorSeverity.Debug, "addFilter", string.Format("successfully added {0} filter", name));

            return filter;
        }

        protected void CheckDsReturnValue(string methodName, int result)
        {
            // Delegates the check to MediaPlayerUtilities, passing this instance's logger.
            MediaPlayerUtilities.CheckDsReturnValue(methodName, result, m_logger);
        }

        protected void CreateLogEntry(ErrorSeverity severity, string methodName, string message)
        {
            // The one message is passed for both text arguments of the logger call.
            m_logger.CreateLogEntry(severity, methodName, message, message);
        }

        protected void CreateLogEntry(Exception ex, string methodName, string message)
        {
            m_logger.CreateLogEntry(ex, methodName, message, message);
        }

        #region NotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null reference.
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
