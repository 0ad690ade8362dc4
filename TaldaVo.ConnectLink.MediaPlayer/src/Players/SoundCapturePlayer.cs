/*
 * Records audio from a chosen input device into an AVI file through a DirectShow capture graph.
 * StartRecord marks the player as recording, sets the file path as the source and plays.
 * OpenSource wires the graph with a capture graph builder, either through a crossbar and a named
 * capture filter for one device name or straight from the device path, and routes the capture
 * stream into an AVI mux that writes the file. StopRecord stops and frees the graph, releasing the
 * crossbar before the base resources. Graph-building failures are logged, the resources freed and
 * MediaFailed raised instead of an exception.
 */
using System;
using DirectShowLib;
using TaldaVo.ConnectLink.Common.Hardware;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    /// <summary>
    /// A MediaPlayer subclass to support capturing sound to Avi files
    /// </summary>
    public class SoundCapturePlayer : MediaPlayerBase
    {
        #region constructors


        public SoundCapturePlayer()
            : base(TaldaVo.ConnectLink.Common.MediaDisplayMode.None, "SoundCapturePlayer")
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// The AudioInputDevice used for audio capture
        /// </summary>
        public AudioInputDevice AudioInputDevice
        {
            get 
            {
                this.VerifyAccess();
                return m_audioInputDevice; 
            }
            // Must be set before recording, because OpenSource reads its Name and DevicePath. Both
            // accessors check thread access, and setting raises PropertyChanged.
            set 
            {
                this.VerifyAccess();
                m_audioInputDevice = value;
                OnPropertyChanged("AudioInputDevice");
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Holds the path of the last graph that was built successfully; StopRecord does not clear
        /// it.
        /// </summary>
        public string CurrentRecordFilePath
        {
            get { return m_currentFilePath; }
        }

        /// <summary>
        /// Method to start a sound capture stream to a file
        /// </summary>
        /// <param name="filePath">The path of the recorded file</param>
        public void StartRecord(string filePath)
        {
            // A second StartRecord while recording is ignored. The flag is set before SetSource
            // and Play, and it is reset if either throws, so the caller can retry.
            if (!m_currentlyRecording)
            {
                try
                {
                    m_currentlyRecording = true;
                    this.SetSource(filePath);
                    this.Play();
                }
                catch (Exception)
                {
                    m_currentlyRecording = false;
                    throw;
                }
            }
        }

        public void StopRecord()
        {
            // Does nothing when not recording. The flag is cleared only after the graph has been
            // freed.
            if (m_currentlyRecording)
            {
                // we only want to free resources in the case of a record.  Live use can be very long-lived (idle for a very long time).
                Stop();
                FreeResources();
                m_currentlyRecording = false;
            }
        }

        /// <summary>
        /// Synchronized locks on this instance, so two threads cannot run it at once. The crossbar
        /// is released and nulled before the base class frees the rest of the graph.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected override void FreeResources()
        {
            CreateLogEntry(TaldaVo.Common.ErrorSeverity.Information, "FreeResources", "Closing DirectShow graph");

            if (m_crossBar != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_crossBar);
                m_crossBar = null;
            }

            base.FreeResources();
        }

        /// <summary>
        /// source is expected to be the output file path; any other type yields a null file name.
        /// The capture graph builder is only a wiring helper and is released in finally whether or
        /// not the graph was built.
        /// </summary>
        protected override void OpenSource(object source)
        {
            ICaptureGraphBuilder2 capGraphBuilder = null;

            try
            {
                CreateLogEntry(TaldaVo.Common.ErrorSeverity.Information, "OpenSource", "creating graph for sound capture");

                if (GraphBuilder == null)
                {
                    throw new Exception("Could not create a graph");
                }

                string fileName = source as string;

                capGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();

                int hr = capGraphBuilder.SetFiltergraph(GraphBuilder);
                CheckDsReturnValue("OpenSource", hr);

                // hack is true only on an exact, case-sensitive match of the device name. That
                // device is wired through a crossbar instead of by device path.
                bool hack = (m_audioInputDevice.Name == "LT1000 Microphone");
                if (hack)
                {
                    CreateLogEntry(TaldaVo.Common.ErrorSeverity.Information, "OpenSource", "Using conexant microphone, adding cross bar filter");

                    m_crossBar = FilterGraphTools.AddFilterByName(GraphBuilder, DirectShowLib.FilterCategory.AMKSCrossbar, "Conexant Polaris Crossbar");
                    if (m_crossBar == null)
                    {
                        CreateLogEntry(TaldaVo.Common.ErrorSeverity.Error, "OpenSource", "Failed to add cross bar filter");
                    }

                    IAMCrossbar crossBar = (IAMCrossbar)m_crossBar;

                    // Routes crossbar input 1 to output 0, then input 3 to output 1; the two
                    // outputs feed the capture filter's first two inputs.
                    hr = crossBar.Route(0, 1);
                    CheckDsReturnValue("OpenSource", hr);

                    hr = crossBar.Route(1, 3);
                    CheckDsReturnValue("OpenSource", hr);

                    m_captureDevice = FilterGraphTools.AddFilterByName(GraphBuilder, DirectShowLib.FilterCategory.VideoInputDevice, "Conexant Polaris Video Capture");

                    // Pins are found by direction and index, connected and then released at once,
                    // because the connection itself is held by the graph.
                    IPin crossBarPin = DsFindPin.ByDirection(m_crossBar, PinDirection.Output, 0);
                    IPin videoCapturePin = DsFindPin.ByDirection(m_captureDevice, PinDirection.Input, 0);

                    hr = this.GraphBuilder.Connect(crossBarPin, videoCapturePin);
                    CheckDsReturnValue("OpenSource", hr);

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(crossBarPin);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(videoCapturePin);

                    CreateLogEntry(TaldaVo.Common.ErrorSeverity.Information, "OpenSource", "Crossbar successfully connected to device filter");


                    crossBarPin = DsFindPin.ByDirection(m_crossBar, PinDirection.Output, 1);
                    videoCapturePin = DsFindPin.ByDirection(m_captureDevice, PinDirection.Input, 1);

                    hr = this.GraphBuilder.Connect(crossBarPin, videoCapturePin);
                    CheckDsReturnValue("OpenSource", hr);

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(crossBarPin);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(videoCapturePin);


                    IBaseFilter muxFilter;
                    IFileSinkFilter fsFilter;


                    // SetOutputFileName adds an AVI mux and a file writer for fileName.
                    // RenderStream then connects the device's capture-category audio pin to that
                    // mux, inserting any filters needed in between.
                    hr = capGraphBuilder.SetOutputFileName(DirectShowLib.MediaSubType.Avi, fileName, out muxFilter, out fsFilter);
                    CheckDsReturnValue("SetCurrentFilePath", hr);

                    hr = capGraphBuilder.RenderStream(DirectShowLib.PinCategory.Capture, MediaType.Audio, m_captureDevice, null, muxFilter);
                    CheckDsReturnValue("OpenSource", hr);

                }
                else
                {
                    // Other devices are added directly from their device path, followed by the
                    // same AVI output steps.
                    m_captureDevice = FilterGraphTools.AddFilterByDevicePath(GraphBuilder, m_audioInputDevice.DevicePath, m_audioInputDevice.ManufacturersName);

                    IBaseFilter muxFilter;
                    IFileSinkFilter fsFilter;

                    hr = capGraphBuilder.SetOutputFileName(DirectShowLib.MediaSubType.Avi, fileName, out muxFilter, out fsFilter);
                    CheckDsReturnValue("SetCurrentFilePath", hr);

                    hr = capGraphBuilder.RenderStream(DirectShowLib.PinCategory.Capture, MediaType.Audio, m_captureDevice, null, muxFilter);
                    CheckDsReturnValue("OpenSource", hr);
                }

                CreateLogEntry(TaldaVo.Common.ErrorSeverity.Debug, "OpenSource", "logging filters in sound capture graph");
                LogFiltersInGraph(GraphBuilder);
                SetupFilterGraph();
                // Set only after the graph is set up, so a failure leaves the previous path in
                // place.
                m_currentFilePath = fileName;
            }
            catch (Exception ex)
            {
                CreateLogEntry(ex, "OpenSource", "exception in SoundCapturePlayer:OpenSource: " + ex.Message);
                // Freeing here also releases a crossbar that was added before the failure.
                FreeResources();
                OnMediaFailed(new MediaFailedEventArgs(ex.Message, ex, MediaFailureMode.Unknown));
            }
            finally
            {
                if (capGraphBuilder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(capGraphBuilder);
                }
            }
        }

        #endregion

        #region member variables

        /// <summary>
        /// The capture device filter that OpenSource adds on either path.
        /// </summary>
        private IBaseFilter m_captureDevice;
        private IBaseFilter m_crossBar;

        #endregion

        #region local types

        private AudioInputDevice m_audioInputDevice;

        // the path of the file needs to be stored globally in order to set it on the writer.
        private string m_currentFilePath;

        /// <summary>
        /// Guards StartRecord and StopRecord so that each acts once per recording.
        /// </summary>
        private bool m_currentlyRecording;

        #endregion

    }
}
