/*
 * Plays a DVD through a DirectShow graph built around the DVD Navigator filter, and records DVD
 * content to AVI files through separate capture graphs. GetGraphBuilder creates the playback graph
 * with its navigator. OpenSource wires the navigator's video, audio, subpicture and Line-21 pins
 * to renderers. eventHookPlay turns graph notifications into PlayStatusChanged reports, while a
 * 100 ms timer keeps Position and FrameNumber current. Each recording method builds its own graph
 * with a new navigator, a video encoder, an audio encoder in most of them, and an AVI mux;
 * m_fileSource always points at that navigator, and m_dvdControl and m_dvdInfo do too in all
 * methods but RecordClip, so DvdController-based calls such as PlayChapterInTitle act on whichever
 * navigator was stored last. The recording loops wait on AutoResetEvents that eventHook sets from
 * notifications delivered to the shared message window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using DirectShowLib;
using DirectShowLib.Dvd;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.DirectShowFilters;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    public class DvdCapturePlayer : MediaPlayerBase
    {
        /// <summary>
        /// Media subtype compared against each navigator output pin's media types in OpenSource to
        /// pick out the subpicture pin, which is then rendered so the overlay appears.
        /// </summary>
        private readonly Guid DVD_SUBPICTURE_TYPE = new Guid("{E06D802D-DB46-11CF-B4D1-00805F6CBBEA}");

        /// <summary>
        /// Receives one DvdVideoTitle, built from the run's output file name, after each
        /// RecordEntireDvd or GetTitleScreenCaptures run that reaches its end; entries are only
        /// appended here.
        /// </summary>
        public List<DvdVideoTitle> VideoTitles = new List<DvdVideoTitle>();

        /// <summary>
        /// Raised from eventHookPlay once per notification drained from the playback graph, on
        /// whatever thread runs the message-window hook.
        /// </summary>
        public event PlayStatusChangedEvent PlayStatusChanged;
        /// <summary>
        /// Raised by RecordEntireDvd and GetTitleScreenCaptures with Initialized, Recording and
        /// RecordComplete; when RecordDvdAsync is used, it fires on the worker thread.
        /// </summary>
        public event StatusChangedEvent StatusChanged;

        /// <summary>
        /// Frames per second, set in SetVideoData as the reciprocal of the per-frame duration in
        /// seconds.
        /// </summary>
        private double m_authoredFrameRate;
        private MediaPositionFormat m_currentPositionFormat;
        /// <summary>
        /// Demuxer chosen by buildGraph from the file extension; null when none applies, in which
        /// case the source filter feeds the renderers directly.
        /// </summary>
        private IBaseFilter m_demuxer = null;

        /// <summary>
        /// Input pin of the hidden VMR9 that OpenSource connects the Line-21 output to; released in
        /// FreeResources.
        /// </summary>
        private IPin m_dummyRendererPin;
        /// <summary>
        /// IVideoWindow of that hidden VMR9, configured by ConfigureDummyWindow so it never shows.
        /// </summary>
        private IVideoWindow m_dummyRenderWindow;
        /// <summary>
        /// Stream length from IMediaSeeking.GetDuration in setMediaSeekingInterface; FrameStep
        /// clamps its target to it and SetVideoData divides it into a frame count.
        /// </summary>
        private long m_duration;
        /// <summary>
        /// Set by eventHook on DvdChapterStart; RecordDvd waits on it to end each of its two
        /// segments.
        /// </summary>
        private AutoResetEvent m_dvdChapterStartedEvent = null;
        private IDvdControl2 m_dvdControl;
        /// <summary>
        /// Set by eventHook on DvdDomainChange; the recording loops then read the navigator's
        /// domain themselves to decide whether to go on.
        /// </summary>
        private AutoResetEvent m_dvdDomainChangedEvent = null;
        private IDvdInfo2 m_dvdInfo;
        /// <summary>
        /// Set when the playback graph reports Complete with Loop off; PlayInternal then restarts
        /// from position 0.
        /// </summary>
        private bool m_ended;
        /// <summary>
        /// Navigator or source filter of the graph built last: buildGraph's source filter, or a
        /// capture graph's navigator looked up by name in the recording methods.
        /// </summary>
        private IBaseFilter m_fileSource = null;
        private long m_frameNumber;
        /// <summary>
        /// Domain carried from one playback notification to the next, because only DvdDomainChange
        /// tells eventHookPlay the domain; starts as FirstPlay, the enum's first value.
        /// </summary>
        private DvdCommandDomain m_lastDomain = DvdCommandDomain.FirstPlay;
        /// <summary>
        /// When true, OnMediaEvent rewinds to the start on Complete instead of ending playback.
        /// </summary>
        private bool m_loop;
        /// <summary>
        /// Seeking capabilities filled by processCapabilities; replaced with a fresh instance in
        /// FreeResources so nothing carries over to the next media.
        /// </summary>
        private MediaCapabilities m_mediaCapabilities;
        /// <summary>
        /// Seeking interface of the playback graph; null until setMediaSeekingInterface stores it,
        /// and null again after FreeResources.
        /// </summary>
        private IMediaSeeking m_mediaSeeking;
        private long m_numberOfFrames;
        /// <summary>
        /// Event interface of the playback graph, attached to the message window in OpenSource and
        /// detached in FreeResources.
        /// </summary>
        private IMediaEventEx m_playEvent = null;
        /// <summary>
        /// Last known playback position in the graph's current time format; updated by the timer,
        /// seeks and FrameStep, and zeroed by PlayInternal after the media ended.
        /// </summary>
        private long m_position;
        /// <summary>
        /// Created on first use by startGraphTimer and reused afterwards.
        /// </summary>
        private DispatcherTimer m_positionTimer;
        /// <summary>
        /// Format asked for through PreferredPositionFormat; the graph may keep a different one,
        /// which is recorded in m_currentPositionFormat.
        /// </summary>
        private MediaPositionFormat m_preferredPositionFormat;
        /// <summary>
        /// Event interface of the capture graph currently recording; set and cleared within each
        /// recording method, its finally block detaching it.
        /// </summary>
        private IMediaEventEx m_recordEvent = null;
        /// <summary>
        /// Set by eventHook when the capture graph posts Complete; created per recording and closed
        /// in that recording's finally block.
        /// </summary>
        private AutoResetEvent m_recordFinishedEvent = null;
        /// <summary>
        /// Uri given to OpenSource; kept so RecordClip and RecordChapter can reopen it after
        /// recording and GetImageInfo can report it.
        /// </summary>
        private Uri m_source;
        /// <summary>
        /// Rate last applied through SetSpeedRatio; starts at 1.0 from the constructor.
        /// </summary>
        private double m_speedRatio;
        /// <summary>
        /// Worker created by RecordDvdAsync to run RecordEntireDvd off the calling thread.
        /// </summary>
        private BackgroundWorker m_worker = null;

        /// <summary>
        /// Instance data passed to SetNotifyWindow for the playback graph; the hooks do not read it
        /// and tell graphs apart only by which event interface they drain.
        /// </summary>
        private const int PLAY_GRAPH_ID = 1968;
        /// <summary>
        /// Instance data passed to SetNotifyWindow for whichever capture graph is recording.
        /// </summary>
        private const int RECORD_GRAPH_ID = 1969;

        /// <summary>
        /// Builds no graph itself; it starts with empty capabilities and a speed ratio of 1.0.
        /// </summary>
        public DvdCapturePlayer(MediaDisplayMode displayMode) : base(displayMode, "DvdCapturePlayer")
        {
            m_mediaCapabilities = new MediaCapabilities();
            m_speedRatio = 1.0;
        }

        /// <summary>
        ///     Logs the HResult values coming out of the various DVD calls and throws a specific
        ///     exception.  It would be nice to do this in the base code for all IMediaDetException
        ///     derivatives.
        /// </summary>
        /// <param name="hresult">The HResult value to analyze.</param>
        private void AnalyzeHResult(int hresult)
        {
            // Zero (S_OK) returns quietly; any other value, positive success codes included, ends
            // in an ApplicationException.
            if(hresult != 0)
            {
                // Cast to uint so the switch can match the 0x8004xxxx constants and the message
                // prints eight hex digits; e.g. -2147220874 prints as 0x80040276 and takes the
                // first case.
                uint value = (uint)hresult;
                string hresultInfo = string.Format("HRESULT is 0x{0:x08}", value);

                switch(value)
                {
                case 0x80040276:
                    throw new ApplicationException(string.Format("Dvd Operation Inhibited Error.  {0}", hresultInfo));
                case 0x80040277:
                    throw new ApplicationException(string.Format("Dvd Invalid Domain for Operation.  {0}", hresultInfo));
                default:
                    throw new ApplicationException(string.Format("Unknown Dvd Controller Exception.  {0}", hresultInfo));
                }
            }
        }

        /// <summary>
        /// Builds a file-playback chain in GraphBuilder: a source filter for the Uri's original
        /// string, a demuxer picked by file extension, then video and audio through hookUpVideo and
        /// hookUpAudio, and finally a log of the graph's filters.
        /// </summary>
        private void buildGraph(Uri source)
        {
            string s = source.OriginalString;


            CreateLogEntry(ErrorSeverity.Debug, "buildGraph", "Building DirectShow graph for file: " + s);
            string extension = Path.GetExtension(s);

            m_fileSource = AddSourceFilterToGraph("buildGraph", GraphBuilder, s);
            // SetupDemux receives the extension and FormatType.Unknown; a null result makes
            // hookUpVideo take pins from the source filter itself and hookUpAudio skip audio.
            m_demuxer = SetupDemux(GraphBuilder, extension,
                                   TaldaVo.ConnectLink.Common.Video.Transcoder.FormatType.Unknown);

            if(null != m_demuxer)
            {
                HookSourceToDemuxer(GraphBuilder, m_fileSource, m_demuxer);
            }

            // Video is hooked up before audio; hookUpVideo throws
            // VideoRenderConnectionFailedException on failure, so in that case audio is never
            // attempted.
            hookUpVideo(m_fileSource, m_demuxer);
            hookUpAudio(m_demuxer);

            LogFiltersInGraph();
        }

        /// <summary>
        /// Reports whether title/chapter navigation is usable, judged from two bits of the
        /// navigator's current UOP mask.
        /// </summary>
        public bool CanNavigate()
        {
            ValidUOPFlag uops;

            int hresult = DvdInfo.GetCurrentUOPS(out uops);

            // These two HRESULTs, which AnalyzeHResult labels operation inhibited and invalid
            // domain, give false instead of an exception; the recording loops depend on this to
            // keep polling while the disc is still starting.
            if(hresult == unchecked((int)0x80040276) ||
               hresult == unchecked((int)0x80040277))
            {
                return false;
            }
            else
            {
                // Any other non-zero HRESULT throws from here.
                AnalyzeHResult(hresult);

                // True when at least one of bits 0x0004 and 0x0002 is clear; e.g. a mask of 0x0006
                // gives false and 0x0002 gives true.
                return ((int)uops & 0x0004) == 0 || ((int)uops & 0x0002) == 0;
            }
        }

        /// <summary>
        /// Keeps the VMR9 window that takes the Line-21 data from appearing: it is hidden, stripped
        /// of the minimize-box, clip-siblings and visible styles, made invisible and kept from
        /// auto-showing. Every HRESULT is turned into an exception, which aborts OpenSource.
        /// </summary>
        private void ConfigureDummyWindow()
        {
            WindowStyle ws;

            int hr;

            hr = m_dummyRenderWindow.put_WindowState(WindowState.Hide);
            DsError.ThrowExceptionForHR(hr);

            hr = m_dummyRenderWindow.get_WindowStyle(out ws);
            DsError.ThrowExceptionForHR(hr);

            //WS_CLIPSIBLINGS	=	0x04000000
            //WS_VISIBLE	=	0x10000000
            //WS_MINIMIZEBOX	=	0x00020000

            ws &= ~WindowStyle.MinimizeBox;
            ws &= ~WindowStyle.ClipSiblings;
            ws &= ~WindowStyle.Visible;


            hr = m_dummyRenderWindow.put_WindowStyle(ws);
            DsError.ThrowExceptionForHR(hr);

            hr = m_dummyRenderWindow.put_Visible(OABool.False);
            DsError.ThrowExceptionForHR(hr);

            // AutoShow false stops the renderer from showing its window by itself when the graph
            // starts running.
            hr = m_dummyRenderWindow.put_AutoShow(OABool.False);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Message-window hook for capture graphs: on WM_GRAPH_NOTIFY it drains every queued event
        /// from m_recordEvent, traces it, and signals the wait handles the recording loops block
        /// on. It leaves handled false and returns IntPtr.Zero, so other hooks, eventHookPlay
        /// included, see the same message.
        /// </summary>
        private IntPtr eventHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(msg == WM_GRAPH_NOTIFY)
            {
                IntPtr param1, param2;
                EventCode code;

                // GetEvent with a 0 ms timeout returns non-zero once the queue is empty, which
                // ends the loop; all pending events are handled per message.
                while(m_recordEvent.GetEvent(out code, out param1, out param2, 0) == 0)
                {
                    string message = string.Empty;

                    // Freed right away; the cases below only read param1 as an integer value,
                    // never through it as a pointer.
                    m_recordEvent.FreeEventParams(code, param1, param2);

                    // Just go ahead and write Dvd events for now - may need them later
                    switch(code)
                    {
                    case EventCode.Complete:
                        message = string.Format("{0}   {1} HRESULT=0x{2:x8}", DateTime.Now, code,
                                                param1.ToInt32());
                        // Complete releases whatever waits on m_recordFinishedEvent, both the
                        // polling loops and waitWhilePumping.
                        m_recordFinishedEvent.Set();
                        break;
                    case EventCode.ErrorAbort:
                        message = string.Format("{0}   {1} HRESULT=0x{2:x8}", DateTime.Now, code,
                                                param1.ToInt32());
                        break;
                    case EventCode.DvdDomainChange:
                        message = string.Format("{0}   {1} {2}", DateTime.Now, code,
                                                ((DvdDomain)param1.ToInt32()).ToString());
                        // Domain changes only signal; the waiting loop reads the new domain from
                        // m_dvdInfo itself.
                        m_dvdDomainChangedEvent.Set();
                        break;
                    case EventCode.DvdChapterStart:
                        message = string.Format("{0}   {1} Chapter #{2}", DateTime.Now, code,
                                                param1.ToInt32());
                        m_dvdChapterStartedEvent.Set();
                        break;
                    case EventCode.DvdError:
                        message = string.Format("{0}   {1} DVDERRCODE {2}", DateTime.Now, code,
                                                param1.ToInt32());
                        break;
                    case EventCode.DvdWarning:
                        message = string.Format("{0}   {1} DVDWARNCODE {2}", DateTime.Now, code,
                                                param1.ToInt32());
                        break;
                    }

                    // Codes without a case fall back to a generic trace line that shows both raw
                    // parameters.
                    if(string.IsNullOrEmpty(message))
                    {
                        Trace.TraceInformation("{1}  GRAPH EVENT: {0} param1={2} param1={3}\n", code.ToString(),
                                               DateTime.Now,
                                               param1.ToInt32(), param2.ToInt32());
                    }
                    else
                    {
                        Trace.TraceInformation(message);
                    }
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Hook for the playback graph: drains m_playEvent, queues each event to OnMediaEvent on
        /// the dispatcher, and, when PlayStatusChanged has subscribers, builds a DvdPlayStatus for
        /// each event.
        /// </summary>
        private IntPtr eventHookPlay(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(msg == WM_GRAPH_NOTIFY)
            {
                EventCode code;
                IntPtr param1, param2;

                while(m_playEvent.GetEvent(out code, out param1, out param2, 0) == 0)
                {
                    m_playEvent.FreeEventParams(code, param1, param2);

                    // Fresh copies per event, so each queued OnMediaEvent call keeps its own code
                    // and parameters after the loop moves on.
                    EventCode queuedCode = code;
                    IntPtr queuedParam1 = param1;
                    IntPtr queuedParam2 = param2;
                    // BeginInvoke does not wait, so OnMediaEvent runs later on the dispatcher
                    // thread rather than inside this drain loop.
                    Dispatcher.BeginInvoke((Action) (() => OnMediaEvent(queuedCode, queuedParam1, queuedParam2)));

                    // Just go ahead and write Dvd events for now - may need them later
                    if(PlayStatusChanged != null)
                    {
                        EventCode msgType = code;

                        // Title and chapter start at 0 and the domain at m_lastDomain; a code with
                        // no case below is reported with these values and PlayState's default,
                        // Stopped.
                        DvdPlayStatus args = new DvdPlayStatus();

                        args.ChapterNumber = 0;
                        args.TitleNumber = 0;
                        args.Domain = m_lastDomain;

                        switch(msgType)
                        {
                        case EventCode.Complete:
                            args.PlayState = DvdPlayState.Stopped;
                            break;
                        case EventCode.ErrorAbort:
                        case EventCode.DvdError:
                            args.PlayState = DvdPlayState.DvdError;
                            break;
                        // Time events take title, chapter and hours, minutes and seconds from the
                        // navigator's current location, dropping the frame part; e.g. 1:02:03 at
                        // frame 15 becomes TimeSpan 01:02:03.
                        case EventCode.Time:
                        case EventCode.DvdCurrentTime:
                        case EventCode.DvdCurrentHmsfTime:
                            args.PlayState = DvdPlayState.Play;

                            DvdPlaybackLocation2 loc;
                            DvdInfo.GetCurrentLocation(out loc);
                            args.TitleNumber = loc.TitleNum;
                            args.ChapterNumber = loc.ChapterNum;
                            args.PlayTime = new TimeSpan(0, loc.TimeCode.bHours, loc.TimeCode.bMinutes,
                                                         loc.TimeCode.bSeconds);
                            break;
                        case EventCode.DvdDomainChange:

                            DvdDomain currentDomain;
                            // The event's own parameter is not read; the domain is fetched back
                            // from the navigator.
                            m_dvdInfo.GetCurrentDomain(out currentDomain);

                            // Stop keeps the previous domain and marks the state Stopped; every
                            // other domain is mapped, and unknown ones are treated as Title.
                            if(currentDomain == DvdDomain.Stop)
                            {
                                args.PlayState = DvdPlayState.Stopped;
                            }
                            else
                            {
                                switch(currentDomain)
                                {
                                case DvdDomain.VideoManagerMenu:
                                    args.Domain = DvdCommandDomain.VideoManagerMenu;
                                    break;
                                case DvdDomain.VideoTitleSetMenu:
                                    args.Domain = DvdCommandDomain.TitlesetMenu;
                                    break;
                                case DvdDomain.Title:
                                    args.Domain = DvdCommandDomain.Title;
                                    break;
                                case DvdDomain.FirstPlay:
                                    args.Domain = DvdCommandDomain.FirstPlay;
                                    break;
                                default:
                                    args.Domain = DvdCommandDomain.Title;
                                    break;
                                }
                            }
                            // Remembered so that later events without domain information report
                            // this domain.
                            m_lastDomain = args.Domain;
                            break;
                        // Title change takes the new title from param1 and assumes chapter 1.
                        case EventCode.DvdTitleChange:
                            args.PlayState = DvdPlayState.Play;
                            args.TitleNumber = param1.ToInt32();
                            args.ChapterNumber = 1;
                            break;
                        case EventCode.DvdChapterStart:
                            args.PlayState = DvdPlayState.Play;
                            // The chapter comes from the event; title and time come from the
                            // navigator's current location.
                            args.ChapterNumber = param1.ToInt32();

                            DvdPlaybackLocation2 loc3;
                            DvdInfo.GetCurrentLocation(out loc3);
                            args.TitleNumber = loc3.TitleNum;
                            args.PlayTime = new TimeSpan(0, loc3.TimeCode.bHours, loc3.TimeCode.bMinutes,
                                                         loc3.TimeCode.bSeconds);

                            break;
                        // Warnings put param1 into TitleNumber and report chapter 1.
                        case EventCode.DvdWarning:
                            args.PlayState = DvdPlayState.DvdWarning;
                            args.TitleNumber = param1.ToInt32();
                            args.ChapterNumber = 1;
                            break;
                        }
                        // Invoked synchronously for each event inside the drain loop.
                        PlayStatusChanged(this, args);
                    }
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Searches every filter in the graph for the first pin of the given direction that offers
        /// a media type whose major or sub type equals the Guid, and returns that pin or null.
        /// OpenSource uses it to find a Line-21 output pin anywhere in the graph.
        /// </summary>
        protected static IPin FindPinInGraphByMediaType(Guid majorOrMinorMediaType, PinDirection pinDirection,
                                                        IGraphBuilder graph)
        {
            // S_OK; Next returns a non-zero value when an enumerator is exhausted, which ends the
            // loops below.
            const int ErrorOk = 0x00000000;

            IEnumFilters filterEnum;
            graph.EnumFilters(out filterEnum);

            // One-slot arrays because the enumerators are asked for one item at a time.
            IBaseFilter[] filters = new IBaseFilter[1];

            IntPtr pFetched = IntPtr.Zero;
            IPin foundCorrectPin = null;

            IEnumMediaTypes mediaTypeEnum = null;

            // Filter enumeration stops as soon as a pin has been found.
            while(foundCorrectPin == null && filterEnum.Next(1, filters, pFetched) == ErrorOk)
            {
                IBaseFilter thisFilter = filters[0];

                int pinIdx = 0;
                IPin filterPin;

                // Pins are taken by index among those of the requested direction until DsFindPin
                // returns null.
                while(foundCorrectPin == null &&
                      (filterPin = DsFindPin.ByDirection(thisFilter, pinDirection, pinIdx)) != null)
                {
                    filterPin.EnumMediaTypes(out mediaTypeEnum);

                    AMMediaType[] mediaType = new AMMediaType[1];
                    IntPtr typesFetched = IntPtr.Zero;

                    while(mediaTypeEnum.Next(1, mediaType, typesFetched) == ErrorOk)
                    {
                        if(mediaType[0].majorType.Equals(majorOrMinorMediaType) ||
                           mediaType[0].subType.Equals(majorOrMinorMediaType))
                        {
                            foundCorrectPin = filterPin;
                            // break leaves only the media-type loop; the outer loop conditions
                            // then stop on foundCorrectPin.
                            break;
                        }
                    }
                    pinIdx++;
                }
            }

            if(mediaTypeEnum != null)
            {
                mediaTypeEnum.Reset();
                Marshal.ReleaseComObject(mediaTypeEnum);
            }

            filterEnum.Reset();
            Marshal.ReleaseComObject(filterEnum);

            return foundCorrectPin;
        }

        /// <summary>
        /// Pauses, then moves the position by numberOfFrames whole frames, negative values stepping
        /// back, clamped to the range 0 through m_duration. Zero frames does nothing, and the call
        /// is ignored when no graph exists.
        /// </summary>
        public void FrameStep(int numberOfFrames)
        {
            if(GraphIsInstantiated)
            {
                lock(PropertyLock)
                {
                    VerifyAccess();

                    if(numberOfFrames != 0)
                    {
                        // PauseInternal also stops the position timer, so no tick can overwrite
                        // the position set below.
                        PauseInternal();
                        OnMediaPaused();

                        long currentPos;
                        int hr = m_mediaSeeking.GetCurrentPosition(out currentPos);
                        CheckDsReturnValue("FrameStep", hr);

                        // Stepping back from 0 and stepping forward from the end are skipped; e.g.
                        // -2 at position 0 or +1 at m_duration leaves the position unchanged.
                        if(numberOfFrames >= 0 || currentPos != 0)
                        {
                            if(numberOfFrames <= 0 || currentPos != m_duration)
                            {
                                // MediaTimePerFrame turns frames into time; e.g. 400,000 per
                                // frame, position 1,000,000, step -3 gives 1,000,000 - 1,200,000 =
                                // -200,000, clamped to 0.
                                long timeOfNewPos = currentPos +
                                                    (numberOfFrames*MediaFileInformation.MediaTimePerFrame);
                                if(timeOfNewPos < 0)
                                {
                                    timeOfNewPos = 0;
                                }
                                else if(timeOfNewPos > m_duration)
                                {
                                    timeOfNewPos = m_duration;
                                }

                                hr = m_mediaSeeking.SetPositions(timeOfNewPos, AMSeekingSeekingFlags.AbsolutePositioning,
                                                                 null, 0);
                                CheckDsReturnValue("FrameStep", hr);

                                // setPosition and updateFrameNumber raise property changes only
                                // when the values differ.
                                setPosition(timeOfNewPos);
                                updateFrameNumber(timeOfNewPos);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tears down the playback graph's state in order: the timer and graph notifications first
        /// so no callback runs during cleanup, then cached values reset to 0 with change
        /// notifications, then the COM references held here, and the base cleanup last.
        /// </summary>
        protected override void FreeResources()
        {
            stopGraphTimer();

            if(null != m_playEvent)
            {
                // A zero window handle stops the graph from posting WM_GRAPH_NOTIFY before the
                // hook is removed.
                m_playEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY, (IntPtr) PLAY_GRAPH_ID);
                MessageWindow.RemoveHook(eventHookPlay);
                m_playEvent = null;
            }

            // m_mediaSeeking do not free.  It is a reference cast of IGraphBuilder
            m_mediaSeeking = null;

            // These setters raise PropertyChanged only for values that were not already 0.
            setPosition(0);
            setDuration(0);
            setAuthoredFrameRate(0);
            setFrameNumber(0);
            setNumberOfFrames(0);

            // A fresh instance, so capabilities of the closed media are not reported for the next
            // one.
            m_mediaCapabilities = new MediaCapabilities();

            if(null != m_demuxer)
            {
                Marshal.ReleaseComObject(m_demuxer);
                m_demuxer = null;
            }

            if(null != m_fileSource)
            {
                Marshal.ReleaseComObject(m_fileSource);
                m_fileSource = null;
            }

            if(null != m_dummyRendererPin)
            {
                Marshal.ReleaseComObject(m_dummyRendererPin);
                m_dummyRendererPin = null;
            }

            if(null != m_dummyRenderWindow)
            {
                Marshal.ReleaseComObject(m_dummyRenderWindow);
                m_dummyRenderWindow = null;
            }

            // m_dvdInfo and m_dvdControl may refer to a capture graph's navigator if a recording
            // ran last; either way they are released here.
            if(null != m_dvdInfo)
            {
                Marshal.ReleaseComObject(m_dvdInfo);
                m_dvdInfo = null;
            }

            if(null != m_dvdControl)
            {
                Marshal.ReleaseComObject(m_dvdControl);
                m_dvdControl = null;
            }

            // Call the base cleanup function for the core functionality
            base.FreeResources();
        }

        /// <summary>
        /// True only when every bit of desiredCapability is set; e.g. file capabilities
        /// CanSeekAbsolute|CanGetDuration asked for CanGetDuration give true, asked for
        /// CanSeekAbsolute|CanPlayBackwards give false.
        /// </summary>
        private static bool GetCapability(AMSeekingSeekingCapabilities fileCapabilities,
                                          AMSeekingSeekingCapabilities desiredCapability)
        {
            return (fileCapabilities & desiredCapability) == desiredCapability;
        }

        /// <summary>
        /// Reads the live position from the graph rather than m_position and converts it by
        /// truncation; 0 when there is no graph or no seeking interface.
        /// </summary>
        public long GetFrameNumber()
        {
            if(GraphIsInstantiated && m_mediaSeeking != null)
            {
                long mediaTime;
                int hr = m_mediaSeeking.GetCurrentPosition(out mediaTime);
                CheckDsReturnValue("GetFrameNumber", hr);

                return GetFrameNumberFromMediaTime(mediaTime);
            }
            return 0;
        }

        /// <summary>
        /// Truncates: at 400,000 per frame, 1,100,000 (2.75 frames) gives frame 2, where
        /// updateFrameNumber would round to 3. Returns 0 without file information or with a
        /// non-positive frame duration.
        /// </summary>
        public long GetFrameNumberFromMediaTime(double mediaTime)
        {
            if(MediaFileInformation != null && MediaFileInformation.MediaTimePerFrame > 0)
            {
                return (long) (mediaTime/MediaFileInformation.MediaTimePerFrame);
            }
            return 0;
        }

        /// <summary>
        /// Reads the pin's current format through IAMStreamConfig and returns frames per second, or
        /// 0 when the pin does not expose that interface; VideoInfo and VideoInfo2 formats are both
        /// read.
        /// </summary>
        private float getFrameRate(IPin pin)
        {
            // Find the video info for the main clip
            IAMStreamConfig config = pin as IAMStreamConfig;
            long avgTimePerFrame = 0;
            float frameRate = 0;

            if(config != null)
            {
                AMMediaType type;
                int hr = config.GetFormat(out type);
                CheckDsReturnValue("setFrameRate", hr);

                if(type.formatType == FormatType.VideoInfo)
                {
                    var videoInfo = new VideoInfoHeader();
                    Marshal.PtrToStructure(type.formatPtr, videoInfo);

                    avgTimePerFrame = videoInfo.AvgTimePerFrame;
                }
                else if(type.formatType == FormatType.VideoInfo2)
                {
                    var videoInfo = new VideoInfoHeader2();
                    Marshal.PtrToStructure(type.formatPtr, videoInfo);

                    avgTimePerFrame = videoInfo.AvgTimePerFrame;
                }

                // Reciprocal of the per-frame duration in seconds; e.g. AvgTimePerFrame 400,000
                // (0.04 s in 100-ns units) gives 25.
                frameRate = (float) (1/(MediaUtilities.ConvertMediaTimeToSeconds(avgTimePerFrame)));

                // The AMMediaType from GetFormat carries its own format block and is freed here.
                DsUtils.FreeAMMediaType(type);
            }
            return frameRate;
        }

        /// <summary>
        /// Creates the playback graph with a DVD Navigator already added under the name "DVD
        /// Navigator", which OpenSource later looks up by that exact string. m_dvdInfo is set here;
        /// m_dvdControl is set only in OpenSource.
        /// </summary>
        protected override IGraphBuilder GetGraphBuilder()
        {
            IGraphBuilder dvdGraph = (IGraphBuilder) new FilterGraph();

            IBaseFilter dvdNav = (IBaseFilter) new DVDNavigator();

            int hr = dvdGraph.AddFilter(dvdNav, "DVD Navigator");
            CheckDsReturnValue("GetGraphBuilder", hr);

            m_dvdInfo = (IDvdInfo2) dvdNav;
            return dvdGraph;
        }

        /// <summary>
        /// Frame number from the live graph position; source as the Uri's original string, or an
        /// empty string when nothing is open.
        /// </summary>
        public override void GetImageInfo(out long frameNumber, out string sourceString)
        {
            frameNumber = GetFrameNumber();

            if(m_source != null)
            {
                sourceString = m_source.OriginalString;
            }
            else
            {
                sourceString = string.Empty;
            }
        }

        /// <summary>
        /// Each end is truncated to a frame on its own; e.g. at 400,000 per frame, 0 to 1,100,000
        /// gives 2 - 0 = 2.
        /// </summary>
        public long GetNumberOfFrames(long startMediaTime, long stopMediaTime)
        {
            long startFrame = GetFrameNumberFromMediaTime(startMediaTime);
            long endFrame = GetFrameNumberFromMediaTime(stopMediaTime);

            return endFrame - startFrame;
        }

        /// <summary>
        /// Returns the filter's first output pin of any media type; the filter's name is read first
        /// so the exception message can name it.
        /// </summary>
        private IPin getOutputPin(IBaseFilter filter)
        {
            FilterInfo filterInfo;
            int hr = filter.QueryFilterInfo(out filterInfo);
            CheckDsReturnValue("getOutputPin", hr);

            IPin pin = DsFindPin.ByDirection(filter, PinDirection.Output, 0);
            if(pin == null)
            {
                throw new Exception(string.Format("unable to get output pin on {0} filter", filterInfo.achName));
            }
            return pin;
        }

        /// <summary>
        /// Builds a capture graph with its own DVD Navigator, a video encoder and the A-law audio
        /// encoder feeding an AVI file. It then waits for the disc to reach a menu, starts title 1
        /// chapter 1 or activates button 1, and records until the graph completes or the navigator
        /// returns to a menu or stop. It blocks the caller for the whole recording and follows the
        /// same steps as RecordEntireDvd.
        /// </summary>
        public void GetTitleScreenCaptures(RecordDvdArgs args)
        {
            IBaseFilter cybLink = null;
            IBaseFilter ffdshowEncoder = null;
            IBaseFilter mpegEnc = null;
            IBaseFilter avimux = null;
            IFileSinkFilter fileWriter = null;
            ICaptureGraphBuilder2 captureGraphBuilder = null;
            IGraphBuilder captureGraph = null;
            IMediaControl capGraphControl = null;

            bool messageHookIsCreated = false;

            try
            {
                // Status events carry one chapter of one; the percent is 0 here and 100 only with
                // RecordComplete.
                if(StatusChanged != null) StatusChanged(this, new DvdRecordStatusChangedEventArgs(DvdRecordStatus.Initialized,
                                                                                              1, 1, 0));

                // Create the capture graph
                captureGraph = (IGraphBuilder) new FilterGraph();

                // A new navigator, separate from the playback graph's; the lines below store it in
                // m_dvdControl, m_dvdInfo and m_fileSource, so DvdController, DvdInfo and
                // CanNavigate address this graph from now on.
                IBaseFilter dvdNav = (IBaseFilter) new DVDNavigator();
                // Registers the graph in the running object table so external graph tools can
                // inspect it while it runs.
                new DsROTEntry(captureGraph);
                int hr = captureGraph.AddFilter(dvdNav, "DVD Navigator");
                CheckDsReturnValue("RecordDvd", hr);

                // Get the IDvdControl2 interface
                m_dvdControl = dvdNav as IDvdControl2;

                if(m_dvdControl == null)
                    throw new Exception("Could not QueryInterface the IDvdControl2 interface");


                // Get the IDvdInfo2 interface
                m_dvdInfo = (IDvdInfo2) dvdNav;

                // Get the filter from the graph
                hr = captureGraph.FindFilterByName("DVD Navigator", out m_fileSource);
                // m_fileSource now holds the same navigator, found by the name it was added under,
                // as the IBaseFilter the pin lookups use.
                CheckDsReturnValue("RecordDvd", hr);


                // Add video encoder
                ffdshowEncoder = AddFfdShowEncoderToGraph(captureGraph);
                IPin enI;
                // Pins are found by name: "In" on the encoder, and "Video" and "AC3" on the
                // navigator; a filter that names its pins differently fails at these lookups.
                hr = ffdshowEncoder.FindPin("In", out enI);
                CheckDsReturnValue("RecordDvd", hr);
                IPin fsVP;
                hr = m_fileSource.FindPin("Video", out fsVP);
                CheckDsReturnValue("RecordDvd", hr);
                // With the navigator's video pin already connected to the encoder, the later
                // RenderStream from the navigator runs through that encoder on its way to the mux.
                hr = captureGraph.Connect(fsVP, enI);
                CheckDsReturnValue("RecordDvd", hr);

                // Add audio encoder
                mpegEnc = AddAudioAlawEncoderToGraph(captureGraph);
                IPin meI;
                hr = mpegEnc.FindPin("In", out meI);
                CheckDsReturnValue("RecordDvd", hr);
                IPin fsAP;
                hr = m_fileSource.FindPin("AC3", out fsAP);
                CheckDsReturnValue("RecordDvd", hr);
                hr = captureGraph.Connect(fsAP, meI);
                CheckDsReturnValue("RecordDvd", hr);


                //Create graph capture builder and tie software
                captureGraphBuilder = (ICaptureGraphBuilder2) new CaptureGraphBuilder2();
                hr = captureGraphBuilder.SetFiltergraph(captureGraph);
                CheckDsReturnValue("RecordDvd", hr);

                // Creates the AVI mux and file writer for args.OutputFileName and returns both;
                // they are released in finally.
                hr = captureGraphBuilder.SetOutputFileName(MediaSubType.Avi, args.OutputFileName, out avimux,
                                                           out fileWriter);
                CheckDsReturnValue("RecordDvd", hr);

                // set the master stream of the avi mux filter
                IConfigAviMux muxFilter = avimux as IConfigAviMux;
                // Stream 1 becomes the AVI mux master stream; the step is skipped when the mux
                // does not expose IConfigAviMux.
                if (muxFilter != null)
                {
                    hr = muxFilter.SetMasterStream(1);
                    CheckDsReturnValue("RecordDvd", hr);
                }

                // Video is rendered from the navigator and audio from the audio encoder's output,
                // both into the same mux.
                hr = captureGraphBuilder.RenderStream(null, MediaType.Video, m_fileSource, null, avimux);
                CheckDsReturnValue("RecordDvd", hr);
                hr = captureGraphBuilder.RenderStream(null, MediaType.Audio, mpegEnc, null, avimux);
                CheckDsReturnValue("RecordDvd", hr);


                // Construct an instance of an AsyncRecording class
                m_recordFinishedEvent = new AutoResetEvent(false);
                m_dvdDomainChangedEvent = new AutoResetEvent(false);
                m_dvdChapterStartedEvent = new AutoResetEvent(false);
                m_recordEvent = (IMediaEventEx) captureGraph;
                // Flags 0 turn notifications on; the window then receives WM_GRAPH_NOTIFY with
                // RECORD_GRAPH_ID as instance data.
                m_recordEvent.SetNotifyFlags(0);
                m_recordEvent.SetNotifyWindow(MessageWindow.Handle, WM_GRAPH_NOTIFY,
                                              (IntPtr) RECORD_GRAPH_ID);
                MessageWindow.AddHook(eventHook);
                // Tells finally that the notification window must be detached and the hook
                // removed.
                messageHookIsCreated = true;

                if(StatusChanged != null) StatusChanged(this, new DvdRecordStatusChangedEventArgs(DvdRecordStatus.Recording,
                                                                                              1, 1,
                                                                                              0));

                capGraphControl = (IMediaControl) captureGraph;
                // Run then Pause starts the graph and holds it paused while the loop below waits
                // for the navigator to report a menu domain.
                capGraphControl.Run();
                capGraphControl.Pause();

                bool stayIn = true;

                // Polls every millisecond and exits only after a domain change to the
                // video-manager or title-set menu; changes to other domains keep it waiting.
                while(stayIn)
                {
                    // Wait for an event
                    if(m_dvdDomainChangedEvent.WaitOne(1))
                    {
                        DvdDomain currentDomain;
                        m_dvdInfo.GetCurrentDomain(out currentDomain);

                        //Find the first title selection
                        if(currentDomain == DvdDomain.VideoManagerMenu ||
                           currentDomain == DvdDomain.VideoTitleSetMenu)
                        {
                            stayIn = false;

                            // If navigation is allowed, jumps straight to title 1 chapter 1;
                            // otherwise presses menu button 1.
                            if(CanNavigate())
                            {
                                Trace.TraceInformation("Attempting to play chapter 1 of title 1\n");
                                PlayChapterInTitle(1, 1);
                            }
                            else
                            {
                                Trace.TraceInformation("Selecting and Activating Button 1\n");
                                SelectAndActivateButton(1);
                            }
                        }
                    }
                }

                // Record mode
                capGraphControl.Run();

                // Signals raised while navigating are dropped, so only events from the recording
                // itself end the loop below.
                m_recordFinishedEvent.Reset();
                m_dvdDomainChangedEvent.Reset();

                bool cont = true;

                while(cont)
                {
                    // chapters each have a screen capture
                    // director cuts have chapters that last less than a second so we
                    // need to peek each second or so.  Press CHAPTER / SKIP NEXT during 
                    // playback to move from one chapter to the next

                    //process every second until the video is complete
                    if(m_recordFinishedEvent.WaitOne(1))
                    {
                        cont = false;
                    }
                        //wait for a domain change - chapter changes do not show up here
                    else if(m_dvdDomainChangedEvent.WaitOne(1))
                    {
                        DvdDomain currentDomain;
                        m_dvdInfo.GetCurrentDomain(out currentDomain);

                        // Returning to a menu or stopping also ends the recording; any other
                        // domain lets it continue.
                        switch(currentDomain)
                        {
                        case DvdDomain.VideoManagerMenu:
                        case DvdDomain.VideoTitleSetMenu:
                        case DvdDomain.Stop:
                            cont = false;
                            break;
                        }
                    }
                }

                // Stop recording
                capGraphControl.Stop();

                // The title is listed only when the recording reached this point without an
                // exception.
                VideoTitles.Add(new DvdVideoTitle(args.OutputFileName));
                // Pins are disconnected while the graph is stopped, before finally releases the
                // filters.
                FilterGraphTools.DisconnectAllPins(captureGraph);
                if(StatusChanged != null) StatusChanged(this, new DvdRecordStatusChangedEventArgs(DvdRecordStatus.RecordComplete,
                                                                                              1, 1,
                                                                                              100));
            }
            finally
            {
                capGraphControl = null;

                // The hook is removed only if it was added, so an early failure leaves nothing to
                // detach.
                if(messageHookIsCreated && m_recordEvent != null)
                {
                    m_recordEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY,
                                                  (IntPtr) RECORD_GRAPH_ID);
                    MessageWindow.RemoveHook(eventHook);
                    m_recordEvent = null;
                }

                if(m_recordFinishedEvent != null)
                {
                    m_recordFinishedEvent.Close();
                    m_recordFinishedEvent = null;
                }

                if(cybLink != null)
                {
                    Marshal.ReleaseComObject(cybLink);
                }

                if(ffdshowEncoder != null)
                {
                    Marshal.ReleaseComObject(ffdshowEncoder);
                }

                if(mpegEnc != null)
                {
                    Marshal.ReleaseComObject(mpegEnc);
                }

                if(avimux != null)
                {
                    Marshal.ReleaseComObject(avimux);
                }

                if(fileWriter != null)
                {
                    Marshal.ReleaseComObject(fileWriter);
                }

                if(captureGraphBuilder != null)
                {
                    Marshal.ReleaseComObject(captureGraphBuilder);
                }

                if(captureGraph != null)
                {
                    Marshal.ReleaseComObject(captureGraph);
                }
            }
        }

        /// <summary>
        /// First input pin of VideoRenderer whatever its connection state; throws when it has none.
        /// </summary>
        private IPin getVideoRendererInputPin()
        {
            IPin pin = DsFindPin.ByDirection(VideoRenderer, PinDirection.Input, 0);
            if(pin == null)
            {
                throw new Exception("unable to get input pin on video renderer");
            }
            return pin;
        }

        /// <summary>
        /// Renders the demuxer's audio pin with intelligent connect. A failure to render is logged
        /// and swallowed, so video still plays without audio; no demuxer means no audio is tried.
        /// Errors outside the inner block are logged and rethrown.
        /// </summary>
        private void hookUpAudio(IBaseFilter demuxer)
        {
            try
            {
                if(demuxer != null)
                {
                    IPin audioPin = GetOutputAudioPin(demuxer);
                    if(audioPin != null)
                    {
                        try
                        {
                            CreateLogEntry(ErrorSeverity.Information, "hookUpAudio", "attempting to render audio pin");
                            int hr;
                            hr = GraphBuilder.Render(audioPin);
                            CheckDsReturnValue("hookUpAudio", hr);
                        }
                        catch(Exception)
                        {
                            CreateLogEntry(ErrorSeverity.Error, "hookUpAudio",
                                           "unable to render audio.  There does appear to be audio present on the demuxer");
                        }
                        Marshal.ReleaseComObject(audioPin);
                    }
                    else
                    {
                        CreateLogEntry(ErrorSeverity.Information, "hookUpAudio", "no audio stream found on demuxer");
                    }
                }
            }
            catch(Exception ex)
            {
                CreateLogEntry(ex, "hookUpAudio",
                               "error occurred hooking up audio with no decoder defined. Message = " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Connects video to VideoRenderer by one of four routes, depending on whether a demuxer
        /// and a SampleGrabber exist; with a grabber the chain runs from demuxer or source through
        /// the grabber to the renderer. Any failure is logged and rethrown as
        /// VideoRenderConnectionFailedException with the original as inner exception.
        /// </summary>
        private void hookUpVideo(IBaseFilter fileSource, IBaseFilter demuxer)
        {
            int hr;

            // The grabber must be in the graph before its pins can be connected below.
            if(SampleGrabber != null)
            {
                hr = GraphBuilder.AddFilter((IBaseFilter) SampleGrabber, "Sample Grabber");
                CheckDsReturnValue("hookUpVideo", hr);
            }

            try
            {
                IPin videoRendererInPin = null;
                IPin filterOutputPin = null;

                //hookup demuxer to video renderer and sample grabber
                if(demuxer != null)
                {
                    if(SampleGrabber == null)
                    {
                        CreateLogEntry(ErrorSeverity.Debug, "hookUpVideo",
                                       "attempting to hook demuxer video out pin to the video renderer in pin");

                        videoRendererInPin = getVideoRendererInputPin();
                        filterOutputPin = GetOutputVideoPin(demuxer);
                        hr = GraphBuilder.Connect(filterOutputPin, videoRendererInPin);
                        CheckDsReturnValue("hookUpGraph", hr);
                    }
                    else
                    {
                        // Grabber route: first leg to the grabber's input, then its output to the
                        // renderer; the first leg's pins are released before the variables are
                        // reused.
                        videoRendererInPin = DsFindPin.ByDirection((IBaseFilter) SampleGrabber, PinDirection.Input, 0);
                        filterOutputPin = GetOutputVideoPin(demuxer);
                        hr = GraphBuilder.Connect(filterOutputPin, videoRendererInPin);
                        CheckDsReturnValue("hookUpGraph", hr);

                        // Release current bad pins
                        Marshal.ReleaseComObject(videoRendererInPin);
                        Marshal.ReleaseComObject(filterOutputPin);

                        filterOutputPin = DsFindPin.ByDirection((IBaseFilter) SampleGrabber, PinDirection.Output, 0);
                        videoRendererInPin = getVideoRendererInputPin();
                        hr = GraphBuilder.Connect(filterOutputPin, videoRendererInPin);
                        CheckDsReturnValue("hookUpGraph", hr);
                    }
                }
                else
                {
                        
                    if(SampleGrabber == null)
                    {
                        CreateLogEntry(ErrorSeverity.Debug, "hookUpVideo",
                                       "attempting to hook file source output pin to the video renderer in pin");

                        videoRendererInPin = getVideoRendererInputPin();
                        filterOutputPin = GetOutputVideoPin(fileSource);
                        hr = GraphBuilder.Connect(filterOutputPin, videoRendererInPin);
                        CheckDsReturnValue("hookUpGraph", hr);

                    }
                    else
                    {
                        CreateLogEntry(ErrorSeverity.Debug, "hookUpVideo",
                                       "attempting to hook file source output pin to the video renderer in pin");

                        // Without a demuxer, the source's first output pin of any type is tried
                        // through the grabber; on any failure the source's video pin goes straight
                        // to the renderer and the grabber stays unconnected.
                        try
                        {
                            videoRendererInPin = DsFindPin.ByDirection((IBaseFilter) SampleGrabber, PinDirection.Input, 0);
                            filterOutputPin = getOutputPin(fileSource);
                            hr = GraphBuilder.Connect(filterOutputPin, videoRendererInPin);
                            CheckDsReturnValue("hookUpGraph", hr);

                            // Release current bad pins
                            Marshal.ReleaseComObject(videoRendererInPin);
                            Marshal.ReleaseComObject(filterOutputPin);

                            filterOutputPin = DsFindPin.ByDirection((IBaseFilter) SampleGrabber, PinDirection.Output, 0);
                            videoRendererInPin = getVideoRendererInputPin();
                            hr = GraphBuilder.Connect(filterOutputPin, videoRendererInPin);
                            CheckDsReturnValue("hookUpGraph", hr);
                        }
                        catch
                        {
                            videoRendererInPin = getVideoRendererInputPin();
                            filterOutputPin = GetOutputVideoPin(fileSource);
                            hr = GraphBuilder.Connect(filterOutputPin, videoRendererInPin);
                            CheckDsReturnValue("hookUpGraph", hr);
                        }
                    }

                    if(videoRendererInPin != null)
                        Marshal.ReleaseComObject(videoRendererInPin);
                    if(filterOutputPin != null)
                        Marshal.ReleaseComObject(filterOutputPin);
                }
            }
            catch(Exception ex)
            {
                CreateLogEntry(ex, "hookUpVideo",
                               "error occurred hooking up video with no decoder defined. Message = " + ex.Message);
                throw new VideoRenderConnectionFailedException("failed to hook up video renderer input pin", ex);
            }
        }

        /// <summary>
        /// Runs on the worker thread, so RecordEntireDvd and its StatusChanged events run off the
        /// calling thread.
        /// </summary>
        private void m_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            RecordDvdArgs args = (RecordDvdArgs) e.Argument;
            RecordEntireDvd(args);
        }

        private void m_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Waits for handle while keeping the dispatcher running: after each failed 1 ms poll it
        /// pushes a nested frame that ends once Background-priority work has run, so queued
        /// messages such as graph notifications get processed on this thread. Returns true when
        /// signalled and false after timeout ms; e.g. timeout 90,000 with no Complete returns false
        /// after about 90 seconds.
        /// </summary>
        private bool waitWhilePumping(WaitHandle handle, int timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while(!handle.WaitOne(1))
            {
                if(watch.ElapsedMilliseconds >= timeout)
                {
                    return false;
                }
                DispatcherFrame frame = new DispatcherFrame();
                // The frame ends when this Background item runs, which comes after higher-priority
                // queued work has been processed.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                System.Windows.Threading.Dispatcher.PushFrame(frame);
            }
            return true;
        }

        /// <summary>
        /// Every 100 ms while playing, copies the graph position into Position and FrameNumber; a
        /// failing GetCurrentPosition leaves both as they were.
        /// </summary>
        private void onGraphTimerTick(object sender, EventArgs e)
        {
            long currentPos;
            if(m_mediaSeeking != null && m_mediaSeeking.GetCurrentPosition(out currentPos) == 0)
            {
                setPosition(currentPos);
                updateFrameNumber(currentPos);
            }
        }

        /// <summary>
        /// The timer stops before the base class handles the close.
        /// </summary>
        protected override void OnMediaClosed()
        {
            stopGraphTimer();
            base.OnMediaClosed();
        }

        /// <summary>
        /// With Loop on, Complete rewinds to 0 and no event of any code reaches the base class.
        /// With Loop off, Complete stops the timer and sets m_ended, and every event is passed to
        /// the base.
        /// </summary>
        protected override void OnMediaEvent(EventCode code, IntPtr lparam1, IntPtr lparam2)
        {
            if(Loop)
            {
                if(code == EventCode.Complete)
                {
                    seekToStart();
                }
            }
            else
            {
                if(code == EventCode.Complete)
                {
                    stopGraphTimer();
                    m_ended = true;
                }
                base.OnMediaEvent(code, lparam1, lparam2);
            }
        }

        /// <summary>
        /// Wires the DVD playback graph: finds the navigator added by GetGraphBuilder, sorts its
        /// output pins by type, renders audio and subpicture, connects MPEG-2 video to
        /// VideoRenderer, routes Line-21 data into a hidden VMR9, then subscribes to graph events.
        /// Any exception in that work is logged, resources are freed and OnMediaFailed is raised;
        /// nothing is thrown to the caller. The Uri is only stored.
        /// </summary>
        protected override void OpenSource(object source)
        {
            // A non-Uri source and a null source are both rejected before the try, so this
            // exception does reach the caller.
            Uri s = source as Uri;
            if(s == null)
            {
                throw new ArgumentException("source cannot be null or empty");
            }

            try
            {
                if(GraphBuilder == null)
                {
                    throw new Exception("Could not create a graph");
                }

                // Renderers are added before any connection is made and ahead of the pin lookups
                // on VideoRenderer below.
                AddRenderers();

                m_source = s;

                int hr;

                IBaseFilter dvdNavigatorFilter;
                IPin dvdPin;

                hr = GraphBuilder.FindFilterByName("DVD Navigator", out dvdNavigatorFilter);
                CheckDsReturnValue("OpenSource", hr);

                m_dvdControl = dvdNavigatorFilter as IDvdControl2;

                if(m_dvdControl == null)
                    throw new Exception("Could not QueryInterface the IDvdControl2 interface");


                // HMSF time-code events make the navigator post the DvdCurrentHmsfTime
                // notifications that eventHookPlay turns into play-time reports.
                hr = m_dvdControl.SetOption(DvdOptionFlag.HmsfTimeCodeEvents, true);
                CheckDsReturnValue("OpenSource", hr);

                // ResetOnStop false keeps the navigator's place when the graph stops instead of
                // going back to the disc start; this HRESULT is not checked.
                m_dvdControl.SetOption(DvdOptionFlag.ResetOnStop, false);

                IPin dvdPinMPEG2Video = null;
                IPin dvdPinAC3Audio = null;
                IPin dvdPinSubPicture = null;

                // Find video and audio pins
                for(int i = 0;
                    (dvdPin = DsFindPin.ByDirection(dvdNavigatorFilter, PinDirection.Output, i)) != null;
                    i++)
                {
                    // Each output pin is assigned by the first of its media types that matches
                    // MPEG-2 video, AC-3 or MPEG-2 audio, or the subpicture GUID; a later pin of
                    // the same kind replaces an earlier one.
                    IEnumMediaTypes pinMediaTypesEnum;
                    AMMediaType[] pinMediaTypes = new AMMediaType[1];

                    IntPtr typesFetched = IntPtr.Zero;

                    dvdPin.EnumMediaTypes(out pinMediaTypesEnum);

                    while(pinMediaTypesEnum.Next(1, pinMediaTypes, typesFetched) == 0)
                    {
                        AMMediaType mediaType = pinMediaTypes[0];

                        if(mediaType.subType == MediaSubType.Mpeg2Video)
                        {
                            dvdPinMPEG2Video = dvdPin;
                            break;
                        }
                        else if(mediaType.subType == MediaSubType.DolbyAC3 || mediaType.subType == MediaSubType.Mpeg2Audio)
                        {
                            dvdPinAC3Audio = dvdPin;
                            break;
                        }
                        else if(mediaType.subType == DVD_SUBPICTURE_TYPE)
                        {
                            dvdPinSubPicture = dvdPin;
                            break;
                        }
                    }
                    // The media-type enumerator is released once per pin.
                    pinMediaTypesEnum.Reset();
                    Marshal.ReleaseComObject(pinMediaTypesEnum);
                }

                // A second, windowed VMR9 used only as a sink for Line-21 data;
                // ConfigureDummyWindow hides it.
                IBaseFilter dummyVideoRenderer = (IBaseFilter) new VideoMixingRenderer9();

                IVMRFilterConfig9 renderOptions = (IVMRFilterConfig9) dummyVideoRenderer;

                // For being able to play the movie externally as well.
                DsError.ThrowExceptionForHR(renderOptions.SetRenderingMode(VMR9Mode.Windowed));
                DsError.ThrowExceptionForHR(renderOptions.SetNumberOfStreams(1));

                DsError.ThrowExceptionForHR(GraphBuilder.AddFilter(dummyVideoRenderer, "Dummy Windowed"));

                // Audio is optional: without an AC-3 or MPEG-2 audio pin the graph plays without
                // sound.
                if(dvdPinAC3Audio != null)
                {
                    DsError.ThrowExceptionForHR(GraphBuilder.Render(dvdPinAC3Audio));
                }

                // Get the dummy renderer pin
                m_dummyRendererPin = DsFindPin.ByConnectionStatus(dummyVideoRenderer, PinConnectedStatus.Unconnected, 0);

                // Connect the real video renderer to the dvd video-out pin
                IPin rendererPinIn = DsFindPin.ByConnectionStatus(VideoRenderer, PinConnectedStatus.Unconnected, 0);
                // MPEG-2 video goes to the first unconnected input of the real renderer; Connect
                // inserts a decoder between them as needed.
                DsError.ThrowExceptionForHR(GraphBuilder.Connect(dvdPinMPEG2Video, rendererPinIn));

                // Get the real video renderer pin (should be the only one left unconnected)
                rendererPinIn = DsFindPin.ByConnectionStatus(VideoRenderer, PinConnectedStatus.Unconnected, 0);

                // Render the subpicture out pin on the DVD filter (this activates the overlay)
                DsError.ThrowExceptionForHR(GraphBuilder.Render(dvdPinSubPicture));

                // Connect the Line-21 out pin to the input pin of the dummy renderer 
                IPin dvdPinLine21 = FindPinInGraphByMediaType(MediaType.AuxLine21Data, PinDirection.Output, GraphBuilder);
                // The Line-21 pin is searched across the whole graph, because it need not belong
                // to the navigator; not finding one aborts opening.
                if(dvdPinLine21 == null)
                    throw new Exception("Could not find the Line21 pin out");

                // Line-21 data ends in the hidden dummy renderer's input, which was captured
                // earlier while still unconnected.
                DsError.ThrowExceptionForHR(GraphBuilder.Connect(dvdPinLine21, m_dummyRendererPin));

                // Set the IVideoWindow interface for the dummy window we created conatining the Line-21 data
                // Set the style
                m_dummyRenderWindow = dummyVideoRenderer as IVideoWindow;
                if(m_dummyRenderWindow == null)
                    throw new Exception("Could not QueryInterface for IVideoWindow");

                ConfigureDummyWindow();

                // Setup the filter graph
                SetupFilterGraph();

                m_playEvent = (IMediaEventEx) GraphBuilder;
                m_playEvent.SetNotifyFlags(0);
                // From here the message window receives WM_GRAPH_NOTIFY for this graph, handled by
                // eventHookPlay until FreeResources detaches it.
                m_playEvent.SetNotifyWindow(MessageWindow.Handle, WM_GRAPH_NOTIFY,
                                            (IntPtr) PLAY_GRAPH_ID);
                MessageWindow.AddHook(eventHookPlay);
            }
            catch(Exception ex)
            {
                CreateLogEntry(ex, "OpenSource", "exception in DvdCapturePlayer:OpenSource: " + ex.Message);
                FreeResources();

                OnMediaFailed(new MediaFailedEventArgs(ex.Message, ex, MediaFailureMode.Unknown));
            }
        }

        /// <summary>
        /// Turns frames per second into 100-ns units per frame; e.g. 25 fps gives (1/25) *
        /// 10,000,000 = 400,000, truncated to long before SetVideoData.
        /// </summary>
        public void OverrideVideoData(string codec, int width, int height, double frameRate)
        {
            double atpf = (1/frameRate)*10000000;

            SetVideoData(codec, width, height, (long) atpf);
        }

        /// <summary>
        /// The timer stops first, so no position tick runs while the graph pauses.
        /// </summary>
        protected override void PauseInternal()
        {
            stopGraphTimer();
            base.PauseInternal();
        }

        /// <summary>
        /// Asks the navigator stored last, the playback one or a capture graph's, to play the
        /// chapter without waiting; the IDvdCmd is discarded and any non-zero HRESULT throws
        /// through AnalyzeHResult.
        /// </summary>
        public void PlayChapterInTitle(int title, int chapter)
        {
            IDvdCmd pCmd;

            int hr = DvdController.PlayChapterInTitle(title, chapter, DvdCmdFlags.None, out pCmd);
            AnalyzeHResult(hr);
        }

        /// <summary>
        /// After the media ended, the cached position is zeroed before playing again; the timer
        /// starts only after the base class has started the graph.
        /// </summary>
        protected override void PlayInternal()
        {
            if(m_ended)
            {
                m_position = 0;
            }
            base.PlayInternal();
            startGraphTimer();
        }

        /// <summary>
        /// Same command path as PlayChapterInTitle, starting the title from its beginning.
        /// </summary>
        public void PlayTitle(int title)
        {
            IDvdCmd pCmd;

            int hr = DvdController.PlayTitle(title, DvdCmdFlags.None, out pCmd);
            AnalyzeHResult(hr);
        }

        /// <summary>
        /// Copies seven capability bits into m_mediaCapabilities, logging each at Verbose level.
        /// </summary>
        private void processCapabilities(AMSeekingSeekingCapabilities capabilities)
        {
            m_mediaCapabilities.CanGetCurrentPosition = GetCapability(capabilities,
                                                                      AMSeekingSeekingCapabilities.CanGetCurrentPos);
            CreateLogEntry(ErrorSeverity.Verbose, "processCapabilities",
                           "CanGetCurrentPosition = " + m_mediaCapabilities.CanGetCurrentPosition);

            m_mediaCapabilities.CanGetDuration = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanGetDuration);
            CreateLogEntry(ErrorSeverity.Verbose, "processCapabilities",
                           "CanGetCurrentDuration = " + m_mediaCapabilities.CanGetDuration);

            m_mediaCapabilities.CanGetStopPosition = GetCapability(capabilities,
                                                                   AMSeekingSeekingCapabilities.CanGetStopPos);
            CreateLogEntry(ErrorSeverity.Verbose, "processCapabilities",
                           "CanGetStopPosition = " + m_mediaCapabilities.CanGetStopPosition);

            m_mediaCapabilities.CanPlayBackwards = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanPlayBackwards);
            CreateLogEntry(ErrorSeverity.Verbose, "processCapabilities",
                           "CanPlayBackwards = " + m_mediaCapabilities.CanPlayBackwards);

            m_mediaCapabilities.CanSeekAbsolute = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanSeekAbsolute);
            CreateLogEntry(ErrorSeverity.Verbose, "processCapabilities",
                           "CanSeekAbsolute = " + m_mediaCapabilities.CanSeekAbsolute);

            m_mediaCapabilities.CanSeekBackwards = GetCapability(capabilities,
                                                                 AMSeekingSeekingCapabilities.CanSeekBackwards);
            CreateLogEntry(ErrorSeverity.Verbose, "processCapabilities",
                           "CanSeekBackwards = " + m_mediaCapabilities.CanSeekBackwards);

            m_mediaCapabilities.CanSeekForwards = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanSeekForwards);
            CreateLogEntry(ErrorSeverity.Verbose, "processCapabilities",
                           "CanSeekForward = " + m_mediaCapabilities.CanSeekForwards);
        }

        /// <summary>
        /// Records one chapter of a title to an AVI file in a separate capture graph, then restores
        /// playback. It stops and clears the current source, records until Complete or a 90-second
        /// timeout, reopens the saved source, seeks to the saved position without a Position
        /// notification, and pauses. Throws InvalidOperationException when no graph exists.
        /// </summary>
        public void RecordChapter(string outputFileName, int titleNumber, int chapterNumber)
        {
            if(GraphIsInstantiated)
            {
                IBaseFilter cybLink = null;
                IBaseFilter ffdshowEncoder = null;
                IBaseFilter mpegEnc = null;
                IBaseFilter avimux = null;
                IFileSinkFilter fileWriter = null;
                ICaptureGraphBuilder2 captureGraphBuilder = null;
                IGraphBuilder captureGraph = null;
                IMediaControl capGraphControl = null;

                bool messageHookIsCreated = false;

                try
                {
                    // Position and source are saved after stopping and put back at the end.
                    Stop();

                    long savedPosition = m_position;
                    Uri savedSource = m_source;
                    // The playback source is cleared for the capture and reopened from savedSource
                    // afterwards.
                    SetSource(null);

                    // Create the capture graph
                    captureGraph = (IGraphBuilder) new FilterGraph();

                    IBaseFilter dvdNav = (IBaseFilter) new DVDNavigator();
                    new DsROTEntry(captureGraph);
                    // The navigator is added under this name and looked up by the same string
                    // below; the two strings must stay identical.
                    int hr = captureGraph.AddFilter(dvdNav, "Cyberlink HDDVD Navigator");
                    CheckDsReturnValue("RecordClip", hr);

                    // Get the IDvdControl2 interface
                    m_dvdControl = dvdNav as IDvdControl2;

                    if(m_dvdControl == null)
                        throw new Exception("Could not QueryInterface the IDvdControl2 interface");


                    // Get the IDvdInfo2 interface
                    m_dvdInfo = (IDvdInfo2) dvdNav;



                    // Get the filter from the graph
                    hr = captureGraph.FindFilterByName("Cyberlink HDDVD Navigator", out m_fileSource);
                    CheckDsReturnValue("RecordClip", hr);



                    // Add video encoder
                    ffdshowEncoder = AddFfdShowEncoderToGraph(captureGraph);
                    IPin enI;
                    hr = ffdshowEncoder.FindPin("In", out enI);
                    CheckDsReturnValue("RecordClip", hr);
                    IPin fsVP;
                    hr = m_fileSource.FindPin("Video", out fsVP);
                    CheckDsReturnValue("RecordClip", hr);
                    hr = captureGraph.Connect(fsVP, enI);
                    CheckDsReturnValue("RecordClip", hr);

                    // Add encoder
                    mpegEnc = AddMpeg3EncoderToGraph(captureGraph);
                    IPin meI;
                    hr = mpegEnc.FindPin("In", out meI);
                    CheckDsReturnValue("RecordClip", hr);
                    IPin fsAP;
                    hr = m_fileSource.FindPin("AC3", out fsAP);
                    CheckDsReturnValue("RecordClip", hr);
                    hr = captureGraph.Connect(fsAP, meI);
                    CheckDsReturnValue("RecordClip", hr);


                    //Create graph capture builder and tie software
                    captureGraphBuilder = (ICaptureGraphBuilder2) new CaptureGraphBuilder2();
                    hr = captureGraphBuilder.SetFiltergraph(captureGraph);
                    CheckDsReturnValue("RecordClip", hr);

                    hr = captureGraphBuilder.SetOutputFileName(MediaSubType.Avi, outputFileName, out avimux,
                                                               out fileWriter);
                    CheckDsReturnValue("RecordClip", hr);



                    hr = captureGraphBuilder.RenderStream(null, MediaType.Video, m_fileSource, null, avimux);
                    CheckDsReturnValue("RecordClip", hr);
                    hr = captureGraphBuilder.RenderStream(null, MediaType.Audio, mpegEnc, null, avimux);
                    CheckDsReturnValue("RecordClip", hr);


                    // Construct an instance of an AsyncRecording class
                    m_recordFinishedEvent = new AutoResetEvent(false);
                    // 30,000 + 60,000 ms: waitWhilePumping gives up after 90 seconds.
                    int timeout = 30000;
                    timeout += 60000;

                    m_recordEvent = (IMediaEventEx) captureGraph;
                    m_recordEvent.SetNotifyFlags(0);
                    m_recordEvent.SetNotifyWindow(MessageWindow.Handle, WM_GRAPH_NOTIFY,
                                                  (IntPtr) RECORD_GRAPH_ID);
                    MessageWindow.AddHook(eventHook);
                    messageHookIsCreated = true;

                    capGraphControl = (IMediaControl) captureGraph;
                    // The graph starts first; the loop below then waits until navigation becomes
                    // possible.
                    capGraphControl.Run();

                    // Once a second, presses menu button 1 until CanNavigate reports navigation
                    // allowed; button errors are swallowed so the loop keeps trying, with no retry
                    // limit.
                    while(!CanNavigate())
                    {
                        Thread.Sleep(1000);

                        try
                        {
                            SelectAndActivateButton(1);
                        }
                        catch(Exception)
                        {
                        }
                    }

                    // Play chapter in title
                    PlayChapterInTitle(titleNumber, chapterNumber);

                    // Record mode
                    capGraphControl.Run();
                    // Pumps dispatcher messages while waiting, so eventHook can set
                    // m_recordFinishedEvent on this thread; recording stops on Complete or at the
                    // timeout.
                    waitWhilePumping(m_recordFinishedEvent, timeout);

                    // Stop recording
                    capGraphControl.Stop();

                    FilterGraphTools.DisconnectAllPins(captureGraph);

                    // after clip recording the dvd player needs to get back to the original seek point.  This
                    //is not a true state restore operation but the assumption is that the video is on a title
                    // page.  This is being called because the seekToPosition call will not operate downstream
                    // causing issues with rendering like a green bar.  A better way to restore the state would be
                    // to record the current title and time, then restore both of these first and then continue with the seek
                    // currently this happens to work because we are using the same base dvd.  It would be better to have a
                    //snap shot right before the recording started and revert to that snap shot
                    SetSource(savedSource);
                    // raiseEvent false stores the position without a Position change notification.
                    SeekToPosition(savedPosition, false);
                    Pause();
                }
                finally
                {
                    capGraphControl = null;

                    if(messageHookIsCreated && m_recordEvent != null)
                    {
                        m_recordEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY,
                                                      (IntPtr) RECORD_GRAPH_ID);
                        MessageWindow.RemoveHook(eventHook);
                        m_recordEvent = null;
                    }

                    if(m_recordFinishedEvent != null)
                    {
                        m_recordFinishedEvent.Close();
                        m_recordFinishedEvent = null;
                    }

                    if(cybLink != null)
                    {
                        Marshal.ReleaseComObject(cybLink);
                    }

                    if(ffdshowEncoder != null)
                    {
                        Marshal.ReleaseComObject(ffdshowEncoder);
                    }

                    if(mpegEnc != null)
                    {
                        Marshal.ReleaseComObject(mpegEnc);
                    }

                    if(avimux != null)
                    {
                        Marshal.ReleaseComObject(avimux);
                    }

                    if(fileWriter != null)
                    {
                        Marshal.ReleaseComObject(fileWriter);
                    }

                    if(captureGraphBuilder != null)
                    {
                        Marshal.ReleaseComObject(captureGraphBuilder);
                    }

                    if(captureGraph != null)
                    {
                        Marshal.ReleaseComObject(captureGraph);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Can't record clip before graph is built");
            }
        }

        /// <summary>
        /// Records the span from startTimeInMediaTime to endTimeInMediaTime to an AVI file, using a
        /// fresh navigator graph positioned with SetPositions, then reopens the playback source at
        /// its saved position and pauses. It sends no DVD navigation commands and leaves
        /// m_dvdControl and m_dvdInfo untouched.
        /// </summary>
        public void RecordClip(string outputFileName, long startTimeInMediaTime, long endTimeInMediaTime)
        {
            if(GraphIsInstantiated)
            {
                IBaseFilter cybLink = null;
                IBaseFilter ffdshowEncoder = null;
                IBaseFilter mpegEnc = null;
                IBaseFilter avimux = null;
                IFileSinkFilter fileWriter = null;
                ICaptureGraphBuilder2 captureGraphBuilder = null;
                IGraphBuilder captureGraph = null;
                IMediaControl capGraphControl = null;

                bool messageHookIsCreated = false;

                try
                {
                    // Playback stops first; position and source are saved and restored after
                    // recording as in RecordChapter.
                    Stop();

                    long savedPosition = m_position;
                    Uri savedSource = m_source;
                    SetSource(null);

                    // Create the capture graph
                    captureGraph = (IGraphBuilder) new FilterGraph();

                    IBaseFilter dvdNav = (IBaseFilter) new DVDNavigator();
                    new DsROTEntry(captureGraph);
                    int hr = captureGraph.AddFilter(dvdNav, "DVD Navigator");
                    CheckDsReturnValue("RecordClip", hr);

                    // Get the filter from the graph
                    hr = captureGraph.FindFilterByName("DVD Navigator", out m_fileSource);
                    CheckDsReturnValue("RecordClip", hr);

                    // Add video encoder
                    ffdshowEncoder = AddFfdShowEncoderToGraph(captureGraph);
                    IPin enI;
                    hr = ffdshowEncoder.FindPin("In", out enI);
                    CheckDsReturnValue("RecordClip", hr);
                    IPin fsVP;
                    hr = m_fileSource.FindPin("Video", out fsVP);
                    CheckDsReturnValue("RecordClip", hr);
                    hr = captureGraph.Connect(fsVP, enI);
                    CheckDsReturnValue("RecordClip", hr);

                    // Add encoder
                    mpegEnc = AddMpeg3EncoderToGraph(captureGraph);
                    IPin meI;
                    hr = mpegEnc.FindPin("In", out meI);
                    CheckDsReturnValue("RecordClip", hr);
                    IPin fsAP;
                    hr = m_fileSource.FindPin("AC3", out fsAP);
                    CheckDsReturnValue("RecordClip", hr);
                    hr = captureGraph.Connect(fsAP, meI);
                    CheckDsReturnValue("RecordClip", hr);


                    //Create graph capture builder and tie software
                    captureGraphBuilder = (ICaptureGraphBuilder2) new CaptureGraphBuilder2();
                    hr = captureGraphBuilder.SetFiltergraph(captureGraph);
                    CheckDsReturnValue("RecordClip", hr);

                    hr = captureGraphBuilder.SetOutputFileName(MediaSubType.Avi, outputFileName, out avimux,
                                                               out fileWriter);
                    CheckDsReturnValue("RecordClip", hr);

                    // Video runs from the navigator through the encoder connected above, and audio
                    // from the encoder returned by AddMpeg3EncoderToGraph, both into the AVI mux.
                    hr = captureGraphBuilder.RenderStream(null, MediaType.Video, m_fileSource, null, avimux);
                    CheckDsReturnValue("RecordClip", hr);
                    hr = captureGraphBuilder.RenderStream(null, MediaType.Audio, mpegEnc, null, avimux);
                    CheckDsReturnValue("RecordClip", hr);

                    // Set times
                    IMediaSeeking capSeeking = (IMediaSeeking) captureGraph;
                    // Start and stop are both absolute; a failing HRESULT is only logged, and
                    // recording proceeds from wherever the navigator is.
                    hr = capSeeking.SetPositions(startTimeInMediaTime, AMSeekingSeekingFlags.AbsolutePositioning,
                                                 endTimeInMediaTime, AMSeekingSeekingFlags.AbsolutePositioning);
                    if(hr != 0)
                    {
                        CreateLogEntry(ErrorSeverity.Error, "RecordClip",
                                       "SetPositions on capture graph returned " + hr);
                    }

                    // Construct an instance of an AsyncRecording class
                    m_recordFinishedEvent = new AutoResetEvent(false);
                    // Clip length in ms plus one minute; e.g. 0 to 300,000,000 (30 s in 100-ns
                    // units) gives 30,000 + 60,000 = 90,000 ms.
                    int timeout = (int) MediaUtilities.ConvertMediaTimeToMilliseconds(endTimeInMediaTime -
                                                                                      startTimeInMediaTime);
                    timeout += 60000;

                    m_recordEvent = (IMediaEventEx) captureGraph;
                    m_recordEvent.SetNotifyWindow(MessageWindow.Handle, WM_GRAPH_NOTIFY,
                                                  (IntPtr) RECORD_GRAPH_ID);
                    // From here eventHook receives this graph's notifications; finally removes it.
                    MessageWindow.AddHook(eventHook);

                    messageHookIsCreated = true;

                    capGraphControl = (IMediaControl) captureGraph;

                    // Record mode
                    capGraphControl.Run();
                    // Pumps dispatcher messages while waiting, so the Complete notification can
                    // set the event on this same thread.
                    waitWhilePumping(m_recordFinishedEvent, timeout);

                    // Stop recording
                    capGraphControl.Stop();

                    FilterGraphTools.DisconnectAllPins(captureGraph);

                    // after clip recording the dvd player needs to get back to the original seek point.  This
                    //is not a true state restore operation but the assumption is that the video is on a title
                    // page.  This is being called because the seekToPosition call will not operate downstream
                    // causing issues with rendering like a green bar.  A better way to restore the state would be
                    // to record the current title and time, then restore both of these first and then continue with the seek
                    // currently this happens to work because we are using the same base dvd.  It would be better to have a
                    //snap shot right before the recording started and revert to that snap shot
                    SetSource(savedSource);
                    // The seek runs on the reopened playback graph.
                    SeekToPosition(savedPosition, false);
                    Pause();
                }
                finally
                {
                    capGraphControl = null;

                    if(messageHookIsCreated && m_recordEvent != null)
                    {
                        m_recordEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY,
                                                      (IntPtr) RECORD_GRAPH_ID);
                        MessageWindow.RemoveHook(eventHook);
                        m_recordEvent = null;
                    }

                    if(m_recordFinishedEvent != null)
                    {
                        m_recordFinishedEvent.Close();
                        m_recordFinishedEvent = null;
                    }

                    if(cybLink != null)
                    {
                        Marshal.ReleaseComObject(cybLink);
                    }

                    if(ffdshowEncoder != null)
                    {
                        Marshal.ReleaseComObject(ffdshowEncoder);
                    }

                    if(mpegEnc != null)
                    {
                        Marshal.ReleaseComObject(mpegEnc);
                    }

                    if(avimux != null)
                    {
                        Marshal.ReleaseComObject(avimux);
                    }

                    if(fileWriter != null)
                    {
                        Marshal.ReleaseComObject(fileWriter);
                    }

                    if(captureGraphBuilder != null)
                    {
                        Marshal.ReleaseComObject(captureGraphBuilder);
                    }

                    if(captureGraph != null)
                    {
                        Marshal.ReleaseComObject(captureGraph);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Can't record clip before graph is built");
            }
        }

        /// <summary>
        /// Records two fixed segments of title 2 into one AVI file: chapter 1 until the next
        /// chapter starts, then, after a pause and a jump, chapter 4 until the next chapter starts.
        /// Either segment also ends on a return to a menu or stop, and the first also on Complete.
        /// Only args.OutputFileName is read.
        /// </summary>
        public void RecordDvd(RecordDvdArgs args)
        {
            IBaseFilter cybLink = null;
            IBaseFilter ffdshowEncoder = null;
            IBaseFilter mpegEnc = null;
            IBaseFilter avimux = null;
            IFileSinkFilter fileWriter = null;
            ICaptureGraphBuilder2 captureGraphBuilder = null;
            IGraphBuilder captureGraph = null;
            IMediaControl capGraphControl = null;

            bool messageHookIsCreated = false;

            try
            {
                // Create the capture graph
                captureGraph = (IGraphBuilder) new FilterGraph();



                IBaseFilter dvdNav = (IBaseFilter) new DVDNavigator();
                new DsROTEntry(captureGraph);
                // The navigator is added under this name and found again by the same string below;
                // the two must match.
                int hr = captureGraph.AddFilter(dvdNav, "Cyberlink HDDVD Navigator");
                CheckDsReturnValue("RecordDvd", hr);



                // Get the IDvdControl2 interface
                m_dvdControl = dvdNav as IDvdControl2;

                if(m_dvdControl == null)
                    throw new Exception("Could not QueryInterface the IDvdControl2 interface");


                // Get the IDvdInfo2 interface
                m_dvdInfo = (IDvdInfo2) dvdNav;



                // Get the filter from the graph
                hr = captureGraph.FindFilterByName("Cyberlink HDDVD Navigator", out m_fileSource);
                CheckDsReturnValue("RecordDvd", hr);



                // Add video encoder
                ffdshowEncoder = AddFfdShowEncoderToGraph(captureGraph);
                IPin enI;
                hr = ffdshowEncoder.FindPin("In", out enI);
                CheckDsReturnValue("RecordDvd", hr);
                IPin fsVP;
                hr = m_fileSource.FindPin("Video", out fsVP);
                CheckDsReturnValue("RecordDvd", hr);
                hr = captureGraph.Connect(fsVP, enI);
                CheckDsReturnValue("RecordDvd", hr);



                // Add encoder
                mpegEnc = AddMpeg3EncoderToGraph(captureGraph);
                IPin meI;
                hr = mpegEnc.FindPin("In", out meI);
                CheckDsReturnValue("RecordDvd", hr);
                IPin fsAP;
                hr = m_fileSource.FindPin("AC3", out fsAP);
                CheckDsReturnValue("RecordDvd", hr);
                hr = captureGraph.Connect(fsAP, meI);
                CheckDsReturnValue("RecordDvd", hr);


                //Create graph capture builder and tie software
                captureGraphBuilder = (ICaptureGraphBuilder2) new CaptureGraphBuilder2();
                hr = captureGraphBuilder.SetFiltergraph(captureGraph);
                CheckDsReturnValue("RecordDvd", hr);

                hr = captureGraphBuilder.SetOutputFileName(MediaSubType.Avi, args.OutputFileName, out avimux,
                                                           out fileWriter);
                CheckDsReturnValue("RecordDvd", hr);
                hr = captureGraphBuilder.RenderStream(null, MediaType.Video, m_fileSource, null, avimux);
                CheckDsReturnValue("RecordDvd", hr);
                hr = captureGraphBuilder.RenderStream(null, MediaType.Audio, mpegEnc, null, avimux);
                CheckDsReturnValue("RecordDvd", hr);


                // Construct an instance of an AsyncRecording class
                m_recordFinishedEvent = new AutoResetEvent(false);
                m_dvdDomainChangedEvent = new AutoResetEvent(false);
                m_dvdChapterStartedEvent = new AutoResetEvent(false);

                int timeout = 30000;
                timeout += 60000;

                m_recordEvent = (IMediaEventEx) captureGraph;
                m_recordEvent.SetNotifyFlags(0);
                m_recordEvent.SetNotifyWindow(MessageWindow.Handle, WM_GRAPH_NOTIFY,
                                              (IntPtr) RECORD_GRAPH_ID);
                MessageWindow.AddHook(eventHook);
                messageHookIsCreated = true;

                capGraphControl = (IMediaControl) captureGraph;
                // Run then Pause starts the graph and holds it paused while navigation is
                // attempted.
                capGraphControl.Run();
                capGraphControl.Pause();

                // Presses menu button 1 once a second until CanNavigate allows navigation; errors
                // from the button press are swallowed.
                while(!CanNavigate())
                {
                    Thread.Sleep(1000);

                    try
                    {
                        SelectAndActivateButton(1);
                    }
                    catch(Exception)
                    {
                    }
                }

                // Title and chapter numbers are fixed here.
                PlayChapterInTitle(2, 1);

                // Record mode
                capGraphControl.Run();

                bool cont = true;
                // Gives a pending chapter-start signal, e.g. one raised by the jump itself, up to
                // 50 ms to be consumed, so the loop ends on a later chapter boundary.
                m_dvdChapterStartedEvent.WaitOne(50);

                while(cont)
                {
                    // chapters each have a screen capture
                    // director cuts have chapters that last less than a second so we
                    // need to peek each second or so.  Press CHAPTER / SKIP NEXT during 
                    // playback to move from one chapter to the next
                    if(m_recordFinishedEvent.WaitOne(1))
                    {
                        // use this if performing a title segment recording
                        // we cancel the recording as soon as the video is over
                        cont = false;
                    }
                    else if(m_dvdChapterStartedEvent.WaitOne(1))
                    {
                        // comment out to return to segment recording
                        cont = false;
                    }
                    // wait for a domain change - chapter changes do not show up here
                    else if(m_dvdDomainChangedEvent.WaitOne(1))
                    {
                        DvdDomain currentDomain;
                        m_dvdInfo.GetCurrentDomain(out currentDomain);

                        // prepare to grab the next segment, override if the epg stop time
                        // has not been met
                        switch(currentDomain)
                        {
                        case DvdDomain.VideoManagerMenu:
                        case DvdDomain.VideoTitleSetMenu:
                        case DvdDomain.Stop:
                            cont = false;
                            break;
                        }
                    }
                }

                // Stop recording
                capGraphControl.Pause();
                // The graph is paused around the jump to chapter 4, then runs again for the second
                // segment.
                PlayChapterInTitle(2, 4);

                // Record mode
                capGraphControl.Run();

                cont = true;
                m_dvdChapterStartedEvent.WaitOne(50);

                // The second segment has no Complete check: only a chapter start or a menu or stop
                // domain ends it.
                while(cont)
                {
                    // chapters each have a screen capture
                    // director cuts have chapters that last less than a second so we
                    // need to peek each second or so.  Press CHAPTER / SKIP NEXT during 
                    // playback to move from one chapter to the next

                    if(m_dvdChapterStartedEvent.WaitOne(1))
                    {
                        // comment out to return to segment recording
                        cont = false;
                    }
                    // wait for a domain change - chapter changes do not show up here
                    else if(m_dvdDomainChangedEvent.WaitOne(1))
                    {
                        DvdDomain currentDomain;
                        m_dvdInfo.GetCurrentDomain(out currentDomain);

                        // prepare to grab the next segment, override if the epg stop time
                        // has not been met
                        switch(currentDomain)
                        {
                        case DvdDomain.VideoManagerMenu:
                        case DvdDomain.VideoTitleSetMenu:
                        case DvdDomain.Stop:
                            cont = false;
                            break;
                        }
                    }
                }

                // Stop recording
                capGraphControl.Stop();

                FilterGraphTools.DisconnectAllPins(captureGraph);
            }
            finally
            {
                capGraphControl = null;

                if(messageHookIsCreated && m_recordEvent != null)
                {
                    m_recordEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY,
                                                  (IntPtr) RECORD_GRAPH_ID);
                    MessageWindow.RemoveHook(eventHook);
                    m_recordEvent = null;
                }

                if(m_recordFinishedEvent != null)
                {
                    m_recordFinishedEvent.Close();
                    m_recordFinishedEvent = null;
                }

                if(cybLink != null)
                {
                    Marshal.ReleaseComObject(cybLink);
                }

                if(ffdshowEncoder != null)
                {
                    Marshal.ReleaseComObject(ffdshowEncoder);
                }

                if(mpegEnc != null)
                {
                    Marshal.ReleaseComObject(mpegEnc);
                }

                if(avimux != null)
                {
                    Marshal.ReleaseComObject(avimux);
                }

                if(fileWriter != null)
                {
                    Marshal.ReleaseComObject(fileWriter);
                }

                if(captureGraphBuilder != null)
                {
                    Marshal.ReleaseComObject(captureGraphBuilder);
                }

                if(captureGraph != null)
                {
                    Marshal.ReleaseComObject(captureGraph);
                }
            }
        }

        /// <summary>
        /// Stops playback, clears the source and runs RecordEntireDvd on a new BackgroundWorker
        /// with args; returns at once, and progress arrives through StatusChanged on the worker
        /// thread. Each call replaces m_worker with a new worker.
        /// </summary>
        public void RecordDvdAsync(RecordDvdArgs args)
        {
            Stop();
            SetSource(null);

            m_worker = new BackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += m_worker_DoWork;
            m_worker.RunWorkerCompleted += m_worker_RunWorkerCompleted;

            m_worker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Records from title 1 chapter 1, or from wherever menu button 1 leads, until the capture
        /// graph completes or the navigator returns to a menu or stop, into one AVI file with video
        /// and A-law audio; then appends a DvdVideoTitle and raises RecordComplete. Its wait loops
        /// do not pump messages, so eventHook must be able to run on another thread, which
        /// RecordDvdAsync arranges by calling this on a worker.
        /// </summary>
        public void RecordEntireDvd(RecordDvdArgs args)
        {
            IBaseFilter cybLink = null;
            IBaseFilter ffdshowEncoder = null;
            IBaseFilter mpegEnc = null;
            IBaseFilter avimux = null;
            IFileSinkFilter fileWriter = null;
            ICaptureGraphBuilder2 captureGraphBuilder = null;
            IGraphBuilder captureGraph = null;
            IMediaControl capGraphControl = null;

            bool messageHookIsCreated = false;

            try
            {
                // Progress is reported as one chapter of one, 0 percent until RecordComplete
                // reports 100.
                if(StatusChanged != null) StatusChanged(this, new DvdRecordStatusChangedEventArgs(DvdRecordStatus.Initialized, 1, 1, 0));

                // Create the capture graph
                captureGraph = (IGraphBuilder) new FilterGraph();

                //Direct Show DVD Navigator is used for LiteOn
                IBaseFilter dvdNav = (IBaseFilter) new DVDNavigator();
                // Registers the capture graph in the running object table so graph tools can
                // inspect it.
                new DsROTEntry(captureGraph);
                int hr = captureGraph.AddFilter(dvdNav, "DVD Navigator");
                CheckDsReturnValue("RecordDvd", hr);

                // Get the IDvdControl2 interface
                m_dvdControl = dvdNav as IDvdControl2;

                if(m_dvdControl == null)
                    throw new Exception("Could not QueryInterface the IDvdControl2 interface");


                // Get the IDvdInfo2 interface
                m_dvdInfo = (IDvdInfo2) dvdNav;



                // Get the filter from the graph
                hr = captureGraph.FindFilterByName("DVD Navigator", out m_fileSource);
                // m_fileSource is the same navigator object, fetched as an IBaseFilter by the name
                // used in AddFilter.
                CheckDsReturnValue("RecordDvd", hr);
                
                
                // Add video encoder
                ffdshowEncoder = AddFfdShowEncoderToGraph(captureGraph);
                IPin enI;
                hr = ffdshowEncoder.FindPin("In", out enI);
                CheckDsReturnValue("RecordDvd", hr);
                IPin fsVP;
                hr = m_fileSource.FindPin("Video", out fsVP);
                CheckDsReturnValue("RecordDvd", hr);
                hr = captureGraph.Connect(fsVP, enI);
                CheckDsReturnValue("RecordDvd", hr);
                
                // Add audio encoder
                mpegEnc = AddAudioAlawEncoderToGraph(captureGraph);
                IPin meI;
                hr = mpegEnc.FindPin("In", out meI);
                CheckDsReturnValue("RecordDvd", hr);
                IPin fsAP;
                hr = m_fileSource.FindPin("AC3", out fsAP);
                CheckDsReturnValue("RecordDvd", hr);
                hr = captureGraph.Connect(fsAP, meI);
                CheckDsReturnValue("RecordDvd", hr);
                
                // Create graph capture builder and tie software
                captureGraphBuilder = (ICaptureGraphBuilder2) new CaptureGraphBuilder2();
                hr = captureGraphBuilder.SetFiltergraph(captureGraph);
                CheckDsReturnValue("RecordDvd", hr);

                hr = captureGraphBuilder.SetOutputFileName(MediaSubType.Avi, args.OutputFileName, out avimux,
                                                           out fileWriter);
                CheckDsReturnValue("RecordDvd", hr);
                

                // set the master stream of the avi mux filter
                IConfigAviMux muxFilter = avimux as IConfigAviMux;
                // Makes stream 1 the mux's master stream when the mux exposes IConfigAviMux;
                // otherwise the default is kept.
                if (muxFilter != null)
                {
                    hr = muxFilter.SetMasterStream(1);
                    CheckDsReturnValue("RecordDvd", hr);
                }

                // Video is rendered from the navigator through the encoder connected above, and
                // audio from the audio encoder's output, into the same mux.
                hr = captureGraphBuilder.RenderStream(null, MediaType.Video, m_fileSource, null, avimux);
                CheckDsReturnValue("RecordDvd", hr);
                hr = captureGraphBuilder.RenderStream(null, MediaType.Audio, mpegEnc, null, avimux);
                CheckDsReturnValue("RecordDvd", hr);
                

                // Construct an instance of an AsyncRecording class
                m_recordFinishedEvent = new AutoResetEvent(false);
                // Per-run auto-reset events, set by eventHook as this graph's notifications
                // arrive.
                m_dvdDomainChangedEvent = new AutoResetEvent(false);
                m_dvdChapterStartedEvent = new AutoResetEvent(false);

                m_recordEvent = (IMediaEventEx) captureGraph;
                m_recordEvent.SetNotifyFlags(0);
                m_recordEvent.SetNotifyWindow(MessageWindow.Handle, WM_GRAPH_NOTIFY,
                                              (IntPtr) RECORD_GRAPH_ID);
                MessageWindow.AddHook(eventHook);
                messageHookIsCreated = true;


                if(StatusChanged != null) StatusChanged(this, new DvdRecordStatusChangedEventArgs(DvdRecordStatus.Recording, 1, 1, 0));

                capGraphControl = (IMediaControl) captureGraph;
                // Started then held paused while the loop below waits for a menu domain.
                capGraphControl.Run();
                capGraphControl.Pause();

                bool stayIn = true;

                // Leaves only when a domain change lands in the video-manager or title-set menu;
                // until then it polls once per millisecond.
                while(stayIn)
                {
                    // Wait for an event
                    if(m_dvdDomainChangedEvent.WaitOne(1))
                    {
                        DvdDomain currentDomain;
                        m_dvdInfo.GetCurrentDomain(out currentDomain);

                        //Find the first title selection
                        if(currentDomain == DvdDomain.VideoManagerMenu ||
                           currentDomain == DvdDomain.VideoTitleSetMenu)
                        {
                            stayIn = false;

                            // Jumps to title 1 chapter 1 when navigation is allowed, otherwise
                            // presses menu button 1 to leave the menu.
                            if(CanNavigate())
                            {
                                Trace.TraceInformation("Attempting to play chapter 1 of title 1\n");
                                PlayChapterInTitle(1, 1);
                            }
                            else
                            {
                                Trace.TraceInformation("Selecting and Activating Button 1\n");
                                SelectAndActivateButton(1);
                            }
                        }
                    }
                }

                // Record the complete movie
                capGraphControl.Run();

                // Stale signals from the navigation phase are cleared, so only the recording's own
                // Complete or domain change stops it.
                m_recordFinishedEvent.Reset();
                m_dvdDomainChangedEvent.Reset();

                bool cont = true;
                while(cont)
                {
                    // chapters each have a screen capture
                    // director cuts have chapters that last less than a second so we
                    // need to peek each second or so.  Press CHAPTER / SKIP NEXT during 
                    // playback to move from one chapter to the next

                    //process every second until the video is complete
                    if(m_recordFinishedEvent.WaitOne(1))
                    {
                        cont = false;
                    }
                    //wait for a domain change - chapter changes do not show up here
                    else if(m_dvdDomainChangedEvent.WaitOne(1))
                    {
                        DvdDomain currentDomain;
                        m_dvdInfo.GetCurrentDomain(out currentDomain);

                        // Menu and stop domains end the recording; title and first-play domains
                        // let it continue.
                        switch(currentDomain)
                        {
                        case DvdDomain.VideoManagerMenu:
                        case DvdDomain.VideoTitleSetMenu:
                        case DvdDomain.Stop:
                            cont = false;
                            break;
                        }
                    }
                }

                // Stop recording
                capGraphControl.Stop();

                // Added only after a run that got this far without an exception.
                VideoTitles.Add(new DvdVideoTitle(args.OutputFileName));
                FilterGraphTools.DisconnectAllPins(captureGraph);

                // The final status reports 100 percent.
                if(StatusChanged != null) StatusChanged(this, new DvdRecordStatusChangedEventArgs(DvdRecordStatus.RecordComplete, 1, 1, 100));
            }
            finally
            {
                capGraphControl = null;

                // Detaches notifications only if the hook was actually added.
                if(messageHookIsCreated && m_recordEvent != null)
                {
                    m_recordEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY,
                                                  (IntPtr) RECORD_GRAPH_ID);
                    MessageWindow.RemoveHook(eventHook);
                    m_recordEvent = null;
                }

                if(m_recordFinishedEvent != null)
                {
                    m_recordFinishedEvent.Close();
                    m_recordFinishedEvent = null;
                }

                if(cybLink != null)
                {
                    Marshal.ReleaseComObject(cybLink);
                }

                if(ffdshowEncoder != null)
                {
                    Marshal.ReleaseComObject(ffdshowEncoder);
                }

                if(mpegEnc != null)
                {
                    Marshal.ReleaseComObject(mpegEnc);
                }

                if(avimux != null)
                {
                    Marshal.ReleaseComObject(avimux);
                }

                if(fileWriter != null)
                {
                    Marshal.ReleaseComObject(fileWriter);
                }

                if(captureGraphBuilder != null)
                {
                    Marshal.ReleaseComObject(captureGraphBuilder);
                }

                if(captureGraph != null)
                {
                    Marshal.ReleaseComObject(captureGraph);
                }
            }
        }

        /// <summary>
        /// Video-only form of the whole-disc recording: the same navigation wait and stop
        /// conditions as RecordEntireDvd, but no audio encoder, no master-stream setting, no status
        /// events and no VideoTitles entry.
        /// </summary>
        public void RecordEntireDvd____WORKS_ON_LITEON_W_NO_SOUND(RecordDvdArgs args)
        {
            IBaseFilter cybLink = null;
            IBaseFilter ffdshowEncoder = null;
            IBaseFilter mpegEnc = null;
            IBaseFilter avimux = null;
            IFileSinkFilter fileWriter = null;
            ICaptureGraphBuilder2 captureGraphBuilder = null;
            IGraphBuilder captureGraph = null;
            IMediaControl capGraphControl = null;

            bool messageHookIsCreated = false;

            try
            {
                // Create the capture graph
                captureGraph = (IGraphBuilder) new FilterGraph();



                IBaseFilter dvdNav = (IBaseFilter) new DVDNavigator();
                new DsROTEntry(captureGraph);
                int hr = captureGraph.AddFilter(dvdNav, "DVD Navigator");
                CheckDsReturnValue("RecordDvd", hr);



                // Get the IDvdControl2 interface
                m_dvdControl = dvdNav as IDvdControl2;

                if(m_dvdControl == null)
                    throw new Exception("Could not QueryInterface the IDvdControl2 interface");


                // Get the IDvdInfo2 interface
                m_dvdInfo = (IDvdInfo2) dvdNav;



                // Get the filter from the graph
                hr = captureGraph.FindFilterByName("DVD Navigator", out m_fileSource);
                CheckDsReturnValue("RecordDvd", hr);



                // Add video encoder
                ffdshowEncoder = AddFfdShowEncoderToGraph(captureGraph);
                IPin enI;
                hr = ffdshowEncoder.FindPin("In", out enI);
                CheckDsReturnValue("RecordDvd", hr);
                IPin fsVP;
                hr = m_fileSource.FindPin("Video", out fsVP);
                CheckDsReturnValue("RecordDvd", hr);
                hr = captureGraph.Connect(fsVP, enI);
                CheckDsReturnValue("RecordDvd", hr);


                //Create graph capture builder and tie software
                captureGraphBuilder = (ICaptureGraphBuilder2) new CaptureGraphBuilder2();
                hr = captureGraphBuilder.SetFiltergraph(captureGraph);
                CheckDsReturnValue("RecordDvd", hr);

                hr = captureGraphBuilder.SetOutputFileName(MediaSubType.Avi, args.OutputFileName, out avimux,
                                                           out fileWriter);
                CheckDsReturnValue("RecordDvd", hr);



                // Only video is rendered into the mux, so the AVI file has no audio stream.
                hr = captureGraphBuilder.RenderStream(null, MediaType.Video, m_fileSource, null, avimux);
                CheckDsReturnValue("RecordDvd", hr);


                // Construct an instance of an AsyncRecording class
                m_recordFinishedEvent = new AutoResetEvent(false);
                m_dvdDomainChangedEvent = new AutoResetEvent(false);
                m_dvdChapterStartedEvent = new AutoResetEvent(false);

                m_recordEvent = (IMediaEventEx) captureGraph;
                m_recordEvent.SetNotifyFlags(0);
                m_recordEvent.SetNotifyWindow(MessageWindow.Handle, WM_GRAPH_NOTIFY,
                                              (IntPtr) RECORD_GRAPH_ID);
                MessageWindow.AddHook(eventHook);
                messageHookIsCreated = true;

                capGraphControl = (IMediaControl) captureGraph;
                // Started then held paused until the navigator reports a menu domain.
                capGraphControl.Run();
                capGraphControl.Pause();

                bool stayIn = true;

                while(stayIn)
                {
                    // Wait for an event
                    if(m_dvdDomainChangedEvent.WaitOne(1))
                    {
                        DvdDomain currentDomain;
                        m_dvdInfo.GetCurrentDomain(out currentDomain);

                        //Find the first title selection
                        if(currentDomain == DvdDomain.VideoManagerMenu ||
                           currentDomain == DvdDomain.VideoTitleSetMenu)
                        {
                            stayIn = false;

                            if(CanNavigate())
                            {
                                Trace.TraceInformation("Attempting to play chapter 1 of title 1\n");
                                PlayChapterInTitle(1, 1);
                            }
                            else
                            {
                                Trace.TraceInformation("Selecting and Activating Button 1\n");
                                SelectAndActivateButton(1);
                            }
                        }
                    }
                }

                capGraphControl.Run();

                m_recordFinishedEvent.Reset();
                m_dvdDomainChangedEvent.Reset();

                bool cont = true;
                // Ends on Complete or on a return to a menu or stop, after the stale signals were
                // reset above.
                while(cont)
                {
                    // chapters each have a screen capture
                    // director cuts have chapters that last less than a second so we
                    // need to peek each second or so.  Press CHAPTER / SKIP NEXT during 
                    // playback to move from one chapter to the next

                    //process every second until the video is complete
                    if(m_recordFinishedEvent.WaitOne(1))
                    {
                        cont = false;
                    }
                        //wait for a domain change - chapter changes do not show up here
                    else if(m_dvdDomainChangedEvent.WaitOne(1))
                    {
                        DvdDomain currentDomain;
                        m_dvdInfo.GetCurrentDomain(out currentDomain);

                        switch(currentDomain)
                        {
                        case DvdDomain.VideoManagerMenu:
                        case DvdDomain.VideoTitleSetMenu:
                        case DvdDomain.Stop:
                            cont = false;
                            break;
                        }
                    }
                }

                // Stop recording
                capGraphControl.Stop();

                FilterGraphTools.DisconnectAllPins(captureGraph);
            }
            finally
            {
                capGraphControl = null;

                if(messageHookIsCreated && m_recordEvent != null)
                {
                    m_recordEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY,
                                                  (IntPtr) RECORD_GRAPH_ID);
                    MessageWindow.RemoveHook(eventHook);
                    m_recordEvent = null;
                }

                if(m_recordFinishedEvent != null)
                {
                    m_recordFinishedEvent.Close();
                    m_recordFinishedEvent = null;
                }

                if(cybLink != null)
                {
                    Marshal.ReleaseComObject(cybLink);
                }

                if(ffdshowEncoder != null)
                {
                    Marshal.ReleaseComObject(ffdshowEncoder);
                }

                if(mpegEnc != null)
                {
                    Marshal.ReleaseComObject(mpegEnc);
                }

                if(avimux != null)
                {
                    Marshal.ReleaseComObject(avimux);
                }

                if(fileWriter != null)
                {
                    Marshal.ReleaseComObject(fileWriter);
                }

                if(captureGraphBuilder != null)
                {
                    Marshal.ReleaseComObject(captureGraphBuilder);
                }

                if(captureGraph != null)
                {
                    Marshal.ReleaseComObject(captureGraph);
                }
            }
        }

        /// <summary>
        /// Seeks the playback graph to an absolute position. raiseEvent chooses whether Position
        /// raises a change notification; FrameNumber is updated either way. VerifyAccess runs
        /// before the graph check, so the call must come from the owning thread even when no graph
        /// exists.
        /// </summary>
        public void SeekToPosition(long position, bool raiseEvent)
        {
            VerifyAccess();

            if(GraphIsInstantiated)
            {
                lock(PropertyLock)
                {
                    if(m_mediaSeeking != null)
                    {
                        CreateLogEntry(ErrorSeverity.Debug, "SeekToPosition", "seek requested");
                        int hr = m_mediaSeeking.SetPositions(position, AMSeekingSeekingFlags.AbsolutePositioning, null,
                                                             0);
                        if(raiseEvent)
                        {
                            setPosition(position);
                            updateFrameNumber(position);
                        }
                        else
                        {
                            m_position = position;
                        }
                        updateFrameNumber(position);
                        CheckDsReturnValue("SeekToPosition", hr);
                        CreateLogEntry(ErrorSeverity.Debug, "SeekToPosition", "seek successful");
                    }
                }
            }
        }

        /// <summary>
        /// Rewinds for looping; the HRESULT is not checked, and Position is set without a change
        /// notification.
        /// </summary>
        private void seekToStart()
        {
            m_mediaSeeking.SetPositions(0, AMSeekingSeekingFlags.AbsolutePositioning, null, 0);
            m_position = 0;
            updateFrameNumber(0);
        }

        /// <summary>
        /// Presses the given menu button on the navigator stored last; any non-zero HRESULT throws
        /// through AnalyzeHResult, which the recording loops catch and retry.
        /// </summary>
        public void SelectAndActivateButton(int iButton)
        {
            int hr = DvdController.SelectAndActivateButton(iButton);
            AnalyzeHResult(hr);
        }

        /// <summary>
        /// Change-notifying setters: each one stores the value and raises PropertyChanged with the
        /// public property name only when the value differs.
        /// </summary>
        private void setAuthoredFrameRate(double authoredFrameRate)
        {
            if(m_authoredFrameRate != authoredFrameRate)
            {
                m_authoredFrameRate = authoredFrameRate;
                OnPropertyChanged("AuthoredFrameRate");
            }
        }

        private void setCurrentPositionFormat(MediaPositionFormat format)
        {
            if(m_currentPositionFormat != format)
            {
                m_currentPositionFormat = format;
                OnPropertyChanged("CurrentPositionFormat");
            }
        }

        private void setDuration(long duration)
        {
            if(m_duration != duration)
            {
                m_duration = duration;
                OnPropertyChanged("Duration");
            }
        }

        private void setFrameNumber(long frameNumber)
        {
            if(m_frameNumber != frameNumber)
            {
                m_frameNumber = frameNumber;
                OnPropertyChanged("FrameNumber");
            }
        }

        /// <summary>
        /// Stores the seeking interface and derives capabilities, the current time format and the
        /// duration from it; a null interface resets the format to None and the duration to 0.
        /// </summary>
        private void setMediaSeekingInterface(IMediaSeeking mediaSeeking)
        {
            m_mediaSeeking = mediaSeeking;

            if(mediaSeeking == null)
            {
                CreateLogEntry(ErrorSeverity.Error, "setMediaSeekingInterface", "mediaSeeking not available");
                setCurrentPositionFormat(MediaPositionFormat.None);
                setDuration(0);
            }
            else
            {
                CreateLogEntry(ErrorSeverity.Verbose, "setMediaSeekingInterface", "mediaSeeking available");

                AMSeekingSeekingCapabilities caps;
                int hr;

                hr = m_mediaSeeking.GetCapabilities(out caps);
                CheckDsReturnValue("setMediaSeekingInterface", hr);

                processCapabilities(caps);


                Guid desiredFormat = ConvertTimeFormat(m_preferredPositionFormat);

                // The requested format may be refused; this HRESULT is ignored, and the format
                // actually in effect is read back below.
                mediaSeeking.SetTimeFormat(desiredFormat);

                Guid curFormat;
                mediaSeeking.GetTimeFormat(out curFormat);

                setCurrentPositionFormat(ConvertTimeFormat(curFormat));


                long duration;
                mediaSeeking.GetDuration(out duration);
                setDuration(duration);
            }
        }

        private void setNumberOfFrames(long numberOfFrames)
        {
            if(m_numberOfFrames != numberOfFrames)
            {
                m_numberOfFrames = numberOfFrames;
                OnPropertyChanged("NumberOfFrames");
            }
        }

        private void setPosition(long position)
        {
            if(m_position != position)
            {
                m_position = position;
                OnPropertyChanged("Position");
            }
        }

        private void setRateIgnoreAudioError(double rate)
        {
            int hr = m_mediaSeeking.SetRate(rate);

            // 0x8004025C - this is returned when an audio device is not installed
            // We do not really need a sound component to play back video
            const uint VFW_E_NO_AUDIO_HARDWARE = 0x8004025C;

            // Every other non-zero HRESULT goes to CheckDsReturnValue.
            if(hr != unchecked((int) VFW_E_NO_AUDIO_HARDWARE))
            {
                CheckDsReturnValue("setRateIgnoreAudioError", hr);
            }
        }

        private void setSpeedRatio(double ratio)
        {
            if(m_speedRatio != ratio)
            {
                m_speedRatio = ratio;
                OnPropertyChanged("SpeedRatio");
            }
        }

        /// <summary>
        /// Sets the graph's playback rate, treating a missing audio device as success; raiseEvent
        /// decides whether SpeedRatio raises a change notification. Nothing happens without a graph
        /// or a seeking interface.
        /// </summary>
        public void SetSpeedRatio(double speedRatio, bool raiseEvent)
        {
            VerifyAccess();

            if(GraphIsInstantiated)
            {
                lock(PropertyLock)
                {
                    if(m_mediaSeeking != null)
                    {
                        CreateLogEntry(ErrorSeverity.Verbose, "SetSpeedRatio", "set rate requested");
                        setRateIgnoreAudioError(speedRatio);

                        if(raiseEvent)
                        {
                            setSpeedRatio(speedRatio);
                        }
                        else
                        {
                            m_speedRatio = speedRatio;
                        }
                        CreateLogEntry(ErrorSeverity.Verbose, "SeekToPosition", "seek successful");
                    }
                }
            }
        }

        /// <summary>
        /// Sets absolute start and stop positions; a failure is logged together with m_duration and
        /// swallowed, so the caller gets no error.
        /// </summary>
        public void SetStartAndStopTimes(long startTimeInMediaTime, long stopTimeInMediaTime)
        {
            VerifyAccess();

            if(GraphIsInstantiated)
            {
                lock(PropertyLock)
                {
                    if(m_mediaSeeking != null)
                    {
                        try
                        {
                            CreateLogEntry(ErrorSeverity.Verbose, "SetStartAndStopTimes",
                                           String.Format(
                                               "SetStartAndStopTimes requested with start time {0} and stop time {1}.",
                                               startTimeInMediaTime, stopTimeInMediaTime));
                            int hr = m_mediaSeeking.SetPositions(startTimeInMediaTime,
                                                                 AMSeekingSeekingFlags.AbsolutePositioning,
                                                                 stopTimeInMediaTime,
                                                                 AMSeekingSeekingFlags.AbsolutePositioning);
                            CheckDsReturnValue("SetStartAndStopTimes", hr);
                            CreateLogEntry(ErrorSeverity.Verbose, "SetStartAndStopTimes", "set positions successful");
                            return;
                        }
                        catch(Exception ex)
                        {
                            CreateLogEntry(ex, "SetStartAndStopTimes",
                                           String.Format(
                                               "Error in SetStartAndStopTimes with start time {0} and stop time {1}. Duration is {2}",
                                               startTimeInMediaTime, stopTimeInMediaTime, m_duration));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives the frame count and authored frame rate from the per-frame duration before
        /// passing the data on; e.g. one hour, 36,000,000,000, divided by 400,000 gives 90,000
        /// frames, and 400,000 is 0.04 s, so 25 fps.
        /// </summary>
        protected override void SetVideoData(string format, int width, int height, long averageTimePerFrame)
        {
            if(averageTimePerFrame > 0)
            {
                setNumberOfFrames(m_duration/averageTimePerFrame);
                MediaFileInformation.NumberOfFrames = m_numberOfFrames;
            }

            double authoredFrameRate = MediaUtilities.ConvertMediaTimeToSeconds(averageTimePerFrame);
            setAuthoredFrameRate(1.0/authoredFrameRate);
            base.SetVideoData(format, width, height, averageTimePerFrame);
        }

        /// <summary>
        /// Creates the 100 ms DispatcherTimer on first use and starts it if idle; later calls add
        /// no further Tick handlers.
        /// </summary>
        private void startGraphTimer()
        {
            CreateLogEntry(ErrorSeverity.Verbose, "startGraphTimer", "starting timer");

            if(m_positionTimer == null)
            {
                m_positionTimer = new DispatcherTimer();
                m_positionTimer.Interval = TimeSpan.FromMilliseconds(100.0);
                m_positionTimer.Tick += new EventHandler(onGraphTimerTick);
            }

            // Called on every start and paired with RemoveWndProcHook in stopGraphTimer.
            AddWndProcHook();

            if(!m_positionTimer.IsEnabled)
            {
                m_positionTimer.Start();
            }
        }

        /// <summary>
        /// Removes the window-procedure hook and stops the timer if running; the timer object is
        /// kept for reuse.
        /// </summary>
        private void stopGraphTimer()
        {
            CreateLogEntry(ErrorSeverity.Verbose, "stopGraphTimer", "stopping timer");
            RemoveWndProcHook();

            if(m_positionTimer != null && m_positionTimer.IsEnabled)
            {
                m_positionTimer.Stop();
            }
        }

        /// <summary>
        /// Moves to the dispatcher thread with a blocking Invoke, then rounds the position to the
        /// nearest frame; e.g. 1,100,000 at 400,000 per frame is 2.75, giving 3, and Math.Round
        /// sends exact halves to the even number, so 2.5 gives 2.
        /// </summary>
        private void updateFrameNumber(long positionInMediaTime)
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new PositionDelegate(updateFrameNumber), new object[] {positionInMediaTime});
            }
            else
            {
                long frameNumber;
                if(MediaFileInformation.MediaTimePerFrame > 0)
                {
                    frameNumber =
                        (long) Math.Round(positionInMediaTime/(double) MediaFileInformation.MediaTimePerFrame);
                }
                else
                {
                    frameNumber = 0;
                }

                setFrameNumber(frameNumber);
            }
        }

        /// <summary>
        /// Maps IBasicAudio's balance of -10000 to 10000 onto -1 to 1 and back; e.g. reading 2500
        /// gives 0.25, and setting -0.5 writes -5000. Reads return 0 without a graph or audio
        /// interface.
        /// </summary>
        public virtual double Balance
        {
            get
            {
                VerifyAccess();
                if(!GraphIsInstantiated)
                {
                    return 0;
                }
                if(BasicAudio == null)
                {
                    return 0;
                }

                int balance;
                int hr = BasicAudio.get_Balance(out balance);

                // A failing get_Balance is only logged.
                if(hr != 0)
                {
                    CreateLogEntry(ErrorSeverity.Debug, "get_Balance",
                                   "basicAudio.get_Balance returned invalid result " + hr);
                }

                // The range of the IBasicAudio.Balance property to 
                // a normal range of -1 to 1
                return balance/10000.0;
            }
            set
            {
                VerifyAccess();

                if(GraphIsInstantiated)
                {
                    lock(PropertyLock)
                    {
                        if(BasicAudio != null)
                        {
                            CreateLogEntry(ErrorSeverity.Verbose, "set_Balance", "Attempting to set balance to " + value);
                            // Truncated toward zero; e.g. 0.33339 becomes 3333.
                            int hBalance = (int) (value*10000);
                            int hr = BasicAudio.put_Balance(hBalance);
                            if(hr != 0)
                            {
                                CreateLogEntry(ErrorSeverity.Debug, "set_Balance",
                                               String.Format(
                                                   "basicAudio.put_Balance returned invalid result {0}.  Possible sound is muted.",
                                                   hr));
                            }
                            else
                            {
                                CreateLogEntry(ErrorSeverity.Verbose, "set_Balance", "Balance set to " + value);
                                // Balance is announced only after a successful put.
                                OnPropertyChanged("Balance");
                            }
                        }
                    }
                }
            }
        }

        public MediaPositionFormat CurrentPositionFormat
        {
            get { return m_currentPositionFormat; }
        }

        public long Duration
        {
            get { return m_duration; }
        }

        /// <summary>
        /// Returns the navigator stored last: the playback graph's from OpenSource, or a capture
        /// graph's from a recording method.
        /// </summary>
        public IDvdControl2 DvdController
        {
            get { return m_dvdControl; }
        }

        /// <summary>
        /// Set by GetGraphBuilder for playback and replaced by recording methods that store their
        /// own navigator.
        /// </summary>
        public IDvdInfo2 DvdInfo
        {
            get { return m_dvdInfo; }
        }

        public long FrameNumber
        {
            get { return m_frameNumber; }
        }

        /// <summary>
        /// Changing the value logs and raises Loop changed; setting the same value does nothing.
        /// </summary>
        public bool Loop
        {
            get { return m_loop; }
            set
            {
                if(m_loop != value)
                {
                    CreateLogEntry(ErrorSeverity.Debug, "set_Loop", "Loop set to " + value);
                    m_loop = value;
                    OnPropertyChanged("Loop");
                }
            }
        }

        public MediaCapabilities MediaCapabilities
        {
            get { return m_mediaCapabilities; }
        }

        public long NumberOfFrames
        {
            get { return m_numberOfFrames; }
        }

        public long Position
        {
            get { return m_position; }
        }

        /// <summary>
        /// A new value is ignored unless a graph exists and it differs; when applied,
        /// setMediaSeekingInterface runs again on the current seeking interface to switch formats
        /// and reread the duration.
        /// </summary>
        public MediaPositionFormat PreferredPositionFormat
        {
            get { return m_preferredPositionFormat; }
            set
            {
                if(GraphIsInstantiated && m_preferredPositionFormat != value)
                {
                    m_preferredPositionFormat = value;
                    setMediaSeekingInterface(m_mediaSeeking);
                    OnPropertyChanged("PreferredPositionFormat");
                }
            }
        }

        /// <summary>
        /// Setting the value opens or closes media through SetSource under ResourceLock, and raises
        /// Source changed each time, even for an unchanged value.
        /// </summary>
        public Uri Source
        {
            get
            {
                return m_source;
            }
            set
            {
                VerifyAccess();

                lock(ResourceLock)
                {
                    if(value != null)
                    {
                        CreateLogEntry(ErrorSeverity.Verbose, "set_Source", "setting source to " + value.OriginalString);
                    }
                    else
                    {
                        CreateLogEntry(ErrorSeverity.Verbose, "set_Source", "setting source to null");
                    }

                    SetSource(value);
                    OnPropertyChanged("Source");
                }
            }
        }

        public double SpeedRatio
        {
            get { return m_speedRatio; }
        }

        /// <summary>
        /// Domains reported in DvdPlayStatus; eventHookPlay maps the navigator's own domains onto
        /// these, treating any it does not list as Title.
        /// </summary>
        public enum DvdCommandDomain
        {
            FirstPlay,
            Title,
            TitlesetMenu,
            VideoManagerMenu
        }

        /// <summary>
        /// Stopped is the enum default, so a DvdPlayStatus whose state was never set reads as
        /// Stopped.
        /// </summary>
        public enum DvdPlayState
        {
            Stopped,
            Paused,
            Play,
            DvdWarning,
            DvdError
        }

        /// <summary>
        /// Of these values, only Initialized, Recording and RecordComplete are raised by the
        /// methods here.
        /// </summary>
        public enum DvdRecordStatus
        {
            Uninitialized,
            Initialized,
            Navigating,
            Recording,
            Error,
            Cancelled,
            RecordComplete
        }

        public delegate void PlayStatusChangedEvent(object sender, DvdPlayStatus args);

        /// <summary>
        /// Lets updateFrameNumber call itself again on the dispatcher thread.
        /// </summary>
        private delegate void PositionDelegate(long position);

        public delegate void StatusChangedEvent(object sender, DvdRecordStatusChangedEventArgs args);

        /// <summary>
        /// Title and chapter pair held in the Chapters collections of the argument classes.
        /// </summary>
        public class DvdChapter
        {
            public int ChapterNumber;
            public int TitleNumber;
        }

        public class DvdChapterImage
        {
            public int ChapterNumber;
            public string ImagePath;
            public int TitleNumber;
        }

        public class DvdPlayStatus
        {
            public int ChapterNumber;
            public DvdCommandDomain Domain;
            public DvdPlayState PlayState;
            public TimeSpan PlayTime;
            public int TitleNumber;

            /// <summary>
            /// Menu domains print only domain and state; FirstPlay and Title add title, chapter and
            /// time, e.g. "Title Play Title 1 Chapter 3 00:12:04".
            /// </summary>
            public override string ToString()
            {
                if(Domain == DvdCommandDomain.FirstPlay ||
                   Domain == DvdCommandDomain.Title)
                {
                    return string.Format("{0} {1} Title {2} Chapter {3} {4}", Domain, PlayState, TitleNumber,
                                         ChapterNumber,
                                         PlayTime);
                }
                else
                {
                    return string.Format("{0} {1}", Domain, PlayState);
                }
            }
        }

        public struct DvdRecordStatusChangedEventArgs
        {
            public readonly int CurrentChapterNumber;
            public readonly int NumberOfChapters;
            public readonly int PercentDoneCurrentChapter;
            public readonly DvdRecordStatus Status;

            /// <summary>
            /// Parameters arrive as chapter count, current chapter and percent; the callers here
            /// always pass 1 and 1, with 0 or 100.
            /// </summary>
            public DvdRecordStatusChangedEventArgs(DvdRecordStatus status, int numChapters, int currentChapter,
                                                   int percentDone)
            {
                Status = status;
                PercentDoneCurrentChapter = percentDone;
                CurrentChapterNumber = currentChapter;
                NumberOfChapters = numChapters;
            }
        }

        public class GetScreenCapturesArgs
        {
            public ObservableCollection<DvdChapter> Chapters = new ObservableCollection<DvdChapter>();
        }

        public class RecordDvdArgs
        {
            public ObservableCollection<DvdChapter> Chapters = new ObservableCollection<DvdChapter>();
            /// <summary>
            /// Path handed to SetOutputFileName by the recording methods that take RecordDvdArgs.
            /// </summary>
            public string OutputFileName = string.Empty;
        }
    }
}
