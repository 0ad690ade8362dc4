/*
 * Shows video in the graph's own video window, reparented into a Windows Forms control, and takes
 * snapshots by copying the latest frame buffered by a sample grabber. AddAdditionalFilters inserts
 * a grabber limited to RGB24 video. CreateVideoRenderer takes IVideoWindow and IBasicVideo from
 * the graph builder and adds the renderer filter. PrepareForPlayback, once the grabber is
 * connected, sizes the control to the video, makes the window a child of it and reads the frame
 * width, height and stride that GetSnapshot needs. If reading that geometry fails, the grabber is
 * released and snapshots are skipped.
 */
using System;
using System.Linq;
using System.Windows;
using DirectShowLib;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    public class SoftwareRenderImplementation : VideoRenderImplementationBase
    {
        #region constructors

        public SoftwareRenderImplementation()
            : base(TaldaVo.ConnectLink.Common.MediaDisplayMode.SoftwareRendered)
        {
        }

        #endregion

        #region public properties

        public System.Windows.Forms.Control DisplayControl
        {
            get { return m_displayControl; }
        }

        #endregion

        #region public methods

        public void SetDisplayControl(System.Windows.Forms.Control displayControl)
        {
            removePanelEvents();
            m_displayControl = displayControl;
        }

        /// <summary>
        /// Has to run before the graph is connected so the grabber's media type limits what it
        /// accepts. The player inserts the filter through AddSampleGrabber.
        /// </summary>
        public override void AddAdditionalFilters(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
            // when rendering in software, we need to add a sample grabber
            m_sampleGrabber = (ISampleGrabber)new SampleGrabber();
            configureSampleGrabber();

            // add the filter to the filter graph
            mediaPlayer.AddSampleGrabber(m_sampleGrabber);
        }

        public override void Close()
        {
            this.VerifyAccess();

            FreeResources();
        }

        public override IBaseFilter CreateVideoRenderer(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
            // Returns null without adding a filter unless the graph builder exposes both window
            // interfaces. Otherwise the filter is added by CLSID, and
            // mediaPlayer.VideoRendererAdded records whether that worked.
            m_videoWindow = mediaPlayer.GraphBuilder as IVideoWindow;
            m_basicVideo = mediaPlayer.GraphBuilder as IBasicVideo;

            if (m_videoWindow == null || m_basicVideo == null)
            {
                return null;
            }

            CreateLogEntry(TaldaVo.Common.ErrorSeverity.Information, "CreateVideoRenderer", "adding Video Mixing Renderer to software rendered graph");
            IBaseFilter videoRenderer = FilterGraphTools.AddFilterFromClsid(mediaPlayer.GraphBuilder, new Guid("B87BEB7B-8D29-423F-AE4D-6582C10175AC"), "VideoRenderer");

            mediaPlayer.VideoRendererAdded = videoRenderer != null;

            CreateLogEntry(TaldaVo.Common.ErrorSeverity.Information, "CreateVideoRenderer", "Video Mixing Renderer added = " + mediaPlayer.VideoRendererAdded.ToString());

            return videoRenderer;
        }

        public override void FreeVideoResources()
        {
        }

        /// <summary>
        /// Releases the class author's dependencies so that the object can be garbage
        /// collected sooner.
        /// </summary>
        public override void FreeResources()
        {
            // Clearing these makes the Move/Resize handler do nothing, and invalidating the
            // control lets it repaint without the last video. Releasing the grabber also turns
            // GetSnapshot into a no-op, because it returns early when the grabber is null.
            m_basicVideo = null;
            m_videoWindow = null;
            removePanelEvents();

            if (m_displayControl != null)
            {
                m_displayControl.Invalidate();
            }

            if (m_sampleGrabber != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_sampleGrabber);
                m_sampleGrabber = null;
            }
        }

        /// <summary>
        /// Reads the buffered sample in two calls. The first, with a zero pointer, only reports the
        /// byte count; the second copies that many bytes into CoTaskMem memory that is freed in
        /// finally.
        /// </summary>
        public override void GetSnapshot(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
            if (m_sampleGrabber != null)
            {
                IntPtr ip = IntPtr.Zero;

                try
                {
                    int hr;
                    int cbBuffer = 0;

                    CreateLogEntry(TaldaVo.Common.ErrorSeverity.Debug, "GetSnapshot", "snapshot requested");

                    // Read how big the buffer needs to be
                    hr = m_sampleGrabber.GetCurrentBuffer(ref cbBuffer, ip);

                    CheckDsReturnValue("GetSnapshot", hr);

                    // Allocate the bytes in unmanaged memory
                    ip = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(cbBuffer);

                    // Read the buffer
                    hr = m_sampleGrabber.GetCurrentBuffer(ref cbBuffer, ip);

                    CheckDsReturnValue("GetSnapshot", hr);

                    if (ip != IntPtr.Zero)
                    {
                        long currentPosition;

                        // create the bitmap
                        Bitmap bitmap;
                        // The frame wraps the unmanaged buffer using the stride from getSizeInfo,
                        // for example 640 pixels at 3 bytes = 1920 bytes per row. Copying it into
                        // a new Bitmap detaches the image from the buffer freed below.
                        using (Bitmap frame = new Bitmap(m_width, m_height, m_stride, PixelFormat.Format24bppRgb, ip))
                        {
                            bitmap = new Bitmap(frame);
                        }
                        // RGB24 samples are stored bottom-up, so the copy is flipped vertically to
                        // come out upright.
                        bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);

                        // get some useful info for the event arg
                        string filePath;
                        mediaPlayer.GetImageInfo(out currentPosition, out filePath);

                        ImageInfo imageInfo = new ImageInfo(bitmap, currentPosition, filePath);
                        mediaPlayer.OnImageCaptured(imageInfo);
                        CreateLogEntry(TaldaVo.Common.ErrorSeverity.Debug, "GetSnapshot", "snapshot successfully captured");

                    }
                    else
                    {
                        CreateLogEntry(TaldaVo.Common.ErrorSeverity.Debug, "GetSnapshot", "snapshot request returned null pointer");
                    }
                }
                finally
                {
                    if (ip != IntPtr.Zero)
                    {
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ip);
                    }
                }
            }
        }

        /// <summary>
        /// Needs the IBasicVideo and IVideoWindow found by CreateVideoRenderer, and a display
        /// control. The control takes the native video size (for example 720x576) before the video
        /// window becomes its child. The frame geometry is read next, and then the Move/Resize
        /// handlers are attached.
        /// </summary>
        public override void PrepareForPlayback()
        {
            int hr;
            int width;
            int height;

            hr = m_basicVideo.GetVideoSize(out width, out height);
            CheckDsReturnValue("PrepareForPlayback", hr);

            DisplayControl.Height = height;
            DisplayControl.Width = width;

            hr = m_videoWindow.put_Owner(DisplayControl.Handle);
            CheckDsReturnValue("PrepareForPlayback", hr);

            // The Child style keeps the window inside the control and moving with it. The clip
            // styles stop it from painting over sibling and child windows.
            hr = m_videoWindow.put_WindowStyle(DirectShowLib.WindowStyle.Child | DirectShowLib.WindowStyle.ClipSiblings | DirectShowLib.WindowStyle.ClipChildren);
            CheckDsReturnValue("PrepareForPlayback", hr);

            // get size stuff.
            getSizeInfo();

            addPanelEvents();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Hooks up the display panel events
        /// </summary>
        private void addPanelEvents()
        {
            if (m_displayControl != null && !m_panelEventsRunning)
            {
                CreateLogEntry(TaldaVo.Common.ErrorSeverity.Information, "addPanelEvents", "Hooking up display panel events");
                m_displayControl.Move += new EventHandler(displayWindowControl_ResizeMove);
                m_displayControl.Resize += new EventHandler(displayWindowControl_ResizeMove);
                m_panelEventsRunning = true;
            }
        }

        /// <summary>
        /// RGB24 matches the Format24bppRgb layout that GetSnapshot assumes when it builds the
        /// bitmap.
        /// </summary>
        private void configureSampleGrabber()
        {
            // Set the media type to video
            AMMediaType mediaType = new AMMediaType();
            mediaType.majorType = MediaType.Video;
            mediaType.subType = MediaSubType.RGB24;
            mediaType.formatType = FormatType.VideoInfo;

            // Configure the sampleGrabber
            int hr = m_sampleGrabber.SetMediaType(mediaType);
            CheckDsReturnValue("configureSampleGrabber", hr);

            DsUtils.FreeAMMediaType(mediaType);

            // tell the SGrabber to buffer this instead of calling a callback
            hr = m_sampleGrabber.SetBufferSamples(true);
            CheckDsReturnValue("configureSampleGrabber", hr);
        }

        /// <summary>
        /// Reads the format the grabber actually connected with, which fixes the frame size. Stride
        /// is ImageSize / height, for example 921600 / 480 = 1920 bytes for 640x480 RGB24. A zero
        /// height or a non-VideoInfo format throws; any failure here is logged and the grabber
        /// released instead of propagating, and the media type is freed in finally in every case.
        /// </summary>
        private void getSizeInfo()
        {
            AMMediaType mediaType = new AMMediaType();

            try
            {
                int hr = m_sampleGrabber.GetConnectedMediaType(mediaType);
                CheckDsReturnValue("getSizeInfo", hr);

                if ((mediaType.formatType != FormatType.VideoInfo) || (mediaType.formatPtr == IntPtr.Zero))
                {
                    throw new NotSupportedException("unknown media type on sample grabber");
                }

                VideoInfoHeader videoInfoHeader = new VideoInfoHeader();

                System.Runtime.InteropServices.Marshal.PtrToStructure(mediaType.formatPtr, videoInfoHeader);

                m_width = videoInfoHeader.BmiHeader.Width;
                m_height = videoInfoHeader.BmiHeader.Height;

                if (m_height != 0)
                {
                    m_stride = videoInfoHeader.BmiHeader.ImageSize / m_height;
                }
                else
                {
                    throw new NotSupportedException("video height is zero on sample grabber");
                }
            }
            catch (Exception ex)
            {
                CreateLogEntry(ex, "getSizeInfo", "exception getting data from sample grabber.  Disabling it");

                // this can be non-fatal.  However, you can not grab images if the samplegrabber is non-functional.
                if (m_sampleGrabber != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_sampleGrabber);
                    m_sampleGrabber = null;
                }
            }
            finally
            {
                DsUtils.FreeAMMediaType(mediaType);
            }
        }

        /// <summary>
        /// Clears the flag even when no control is set, so a later addPanelEvents can attach again.
        /// </summary>
        private void removePanelEvents()
        {
            if (m_displayControl != null && m_panelEventsRunning)
            {
                m_displayControl.Resize -= new EventHandler(displayWindowControl_ResizeMove);
                m_displayControl.Move -= new EventHandler(displayWindowControl_ResizeMove);
            }

            m_panelEventsRunning = false;
        }

        #region event handlers

        /// <summary>
        /// Keeps the video window filling the control from its top-left corner after each move or
        /// resize.
        /// </summary>
        private void displayWindowControl_ResizeMove(object sender, EventArgs e)
        {
            if (m_videoWindow != null)
            {
                m_videoWindow.SetWindowPosition(0, 0, DisplayControl.Width, DisplayControl.Height);
            }
        }

        #endregion

        #endregion

        #region member variables

        private System.Windows.Forms.Control m_displayControl;
        private bool m_panelEventsRunning;

        // the interface pointers
        private IBasicVideo m_basicVideo;
        /// <summary>
        /// Null before AddAdditionalFilters and after FreeResources or a failed getSizeInfo;
        /// GetSnapshot checks it.
        /// </summary>
        private ISampleGrabber m_sampleGrabber;
        private IVideoWindow m_videoWindow;

        // the frame info
        private int m_height;
        /// <summary>
        /// Bytes per row in the grabber's buffer. getSizeInfo sets it, and it is passed to the
        /// Bitmap constructor.
        /// </summary>
        private int m_stride;
        private int m_width;

        #endregion
    }
}
