/*
 * Renders video inside a caller-supplied Windows Forms control through a DirectShow Video Mixing
 * Renderer in windowless mode, preferring VMR9 and falling back to VMR7. SetDisplayControl has to
 * come before CreateVideoRenderer, which ties the renderer to the control's handle and client
 * rectangle and stores the windowless-control interface of the renderer it chose.
 * PrepareForPlayback then hooks the control's Move, Resize and Paint events and the system
 * display-settings event, so the video follows the control. GetSnapshot asks the active renderer
 * for its current frame as a packed DIB and turns it into a Bitmap through GDI+. Close,
 * FreeResources and SetDisplayControl unhook the events again.
 */
using System;
using System.Windows;
using DirectShowLib;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    public class HostedWindowRenderImplementation : VideoRenderImplementationBase
    {
        #region constructors

        /// <summary>
        /// The base class is given the HostedWindow display mode; all the drawing depends on the
        /// display control that is supplied later.
        /// </summary>
        public HostedWindowRenderImplementation()
            : base(TaldaVo.ConnectLink.Common.MediaDisplayMode.HostedWindow)
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// Null until SetDisplayControl is called. CreateVideoRenderer and the event handlers
        /// dereference it, so it must be set before a graph is built.
        /// </summary>
        public System.Windows.Forms.Control DisplayControl
        {
            get { return m_displayControl; }
        }

        #endregion

        #region public methods

        public void SetDisplayControl(System.Windows.Forms.Control displayControl)
        {
            // Events are detached from the old control first, so handlers stay registered only on
            // the current control. The new control is hooked on the next PrepareForPlayback.
            removePanelEvents();
            m_displayControl = displayControl;
        }

        /// <summary>
        /// Only detaches events and invalidates the control so it repaints without the last video
        /// frame. The windowless-control references stay set until FreeVideoResources drops them.
        /// </summary>
        public override void Close()
        {
            this.VerifyAccess();
            removePanelEvents();

            if (m_displayControl != null)
            {
                m_displayControl.Invalidate();
            }
        }

        /// <summary>
        /// Creates and configures the renderer and returns the filter to the caller without adding
        /// it to a graph here. The chosen type is recorded in mediaPlayer.VideoRendererType. Each
        /// DirectShow call is checked under the name CreateGraph, so a failing HRESULT throws out
        /// of this method.
        /// </summary>
        public override IBaseFilter CreateVideoRenderer(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
            // usingVMR9 becomes true only when the VMR9 object was obtained; otherwise the VMR7
            // branch below runs.
            bool usingVMR9 = false;
            int hr;
            IVMRFilterConfig vmrConfig = null;
            IVMRFilterConfig9 vmrConfig9 = null;
            IBaseFilter videoRenderer = null;

            // test for VMR9 support
            if (FilterGraphTools.IsVMR9Present())
            {
                videoRenderer = new VideoMixingRenderer9() as IBaseFilter;
                if (videoRenderer != null)
                {
                    CreateLogEntry(TaldaVo.Common.ErrorSeverity.Information, "CreateVideoRenderer", "VMR9 support found.  Using vmr9 to render video");
                    vmrConfig9 = (IVMRFilterConfig9)videoRenderer;
                    mediaPlayer.VideoRendererType = VideoRendererType.VideoMixingRenderer9;
                    usingVMR9 = true;
                }
            }

            if (!usingVMR9)
            {
                CreateLogEntry(TaldaVo.Common.ErrorSeverity.Information, "CreateVideoRenderer", "VMR9 support not found.  Using vmr7 to render video");

                // operating system does not support VMR9, use VMR7 instead.
                videoRenderer = new VideoMixingRenderer() as IBaseFilter;
                if (videoRenderer != null)
                {
                    vmrConfig = (IVMRFilterConfig)videoRenderer;
                    mediaPlayer.VideoRendererType = VideoRendererType.VideoMixingRenderer7;
                }
            }

            // test it
            if (vmrConfig == null && vmrConfig9 == null)
            {
                // Reached when neither renderer produced a configuration interface; the exception
                // is logged before it is thrown.
                string message = "Unable to create a video renderer in the hosted media player";
                Exception ex = new InvalidOperationException(message);
                CreateLogEntry(ex, "CreateVideoRenderer", message);
                throw ex;
            }

            // configure the vmr.
            if (vmrConfig9 != null)
            {
                // set the number of stream
                hr = vmrConfig9.SetNumberOfStreams(1);
                CheckDsReturnValue("CreateGraph", hr);

                // disable direct draw since we are hosting
                hr = vmrConfig9.SetRenderingMode(VMR9Mode.Windowless);
                CheckDsReturnValue("CreateGraph", hr);

                // In windowless mode the renderer draws into the display control instead of its
                // own window. This interface is what GetSnapshot and the Paint, Move/Resize and
                // display-settings handlers call.
                m_windowlessCtrl9 = (IVMRWindowlessControl9)videoRenderer;

                // associate the window
                hr = m_windowlessCtrl9.SetVideoClippingWindow(m_displayControl.Handle);
                // In the next call a null source rectangle means the whole frame, scaled into the
                // control's client rectangle; for example, a 640x480 video in a 320x240 client
                // area is drawn at half size.
                CheckDsReturnValue("CreateGraph", hr);

                // setup the video position window
                hr = m_windowlessCtrl9.SetVideoPosition(null, DsRect.FromRectangle(m_displayControl.ClientRectangle));
                CheckDsReturnValue("CreateGraph", hr);
            }
            else
            {
                // set the number of stream
                hr = vmrConfig.SetNumberOfStreams(1);
                CheckDsReturnValue("CreateGraph", hr);

                // disable direct draw since we are hosting
                hr = vmrConfig.SetRenderingMode(VMRMode.Windowless);
                CheckDsReturnValue("CreateGraph", hr);

                // Mirrors the VMR9 path. Only m_windowlessCtrl is set here, and every handler
                // checks it before m_windowlessCtrl9.
                m_windowlessCtrl = (IVMRWindowlessControl)videoRenderer;

                // associate the window
                hr = m_windowlessCtrl.SetVideoClippingWindow(m_displayControl.Handle);
                CheckDsReturnValue("CreateGraph", hr);

                // setup the video position window
                hr = m_windowlessCtrl.SetVideoPosition(null, DsRect.FromRectangle(m_displayControl.ClientRectangle));
                CheckDsReturnValue("CreateGraph", hr);
            }

            return videoRenderer;
        }

        /// <summary>
        /// Releases the class author's dependencies so that the object can be garbage
        /// collected sooner.
        /// </summary>
        public override void FreeResources()
        {
            removePanelEvents();
        }

        /// <summary>
        /// Dropping both references makes the Paint, Move/Resize and display-settings handlers do
        /// nothing. The COM objects themselves are not released here.
        /// </summary>
        public override void FreeVideoResources()
        {
            if (m_windowlessCtrl != null)
            {
                m_windowlessCtrl = null;
            }

            if (m_windowlessCtrl9 != null)
            {
                m_windowlessCtrl9 = null;
            }
        }

        /// <summary>
        /// Uses the VMR7 control when it is present, otherwise the VMR9 one. GetCurrentImage
        /// returns a CoTaskMem-allocated packed DIB (header, optional palette, pixels) that this
        /// method owns and frees in finally; a zero pointer there frees nothing. The frame is
        /// passed to mediaPlayer.OnImageCaptured together with the position and file path from
        /// GetImageInfo.
        /// </summary>
        public override void GetSnapshot(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
            IntPtr imagePointer = IntPtr.Zero;
            this.VerifyAccess();

            try
            {
                CreateLogEntry(TaldaVo.Common.ErrorSeverity.Debug, "GetSnapshot", "snapshot requested");
                int hr;
                if (m_windowlessCtrl != null)
                {
                    hr = m_windowlessCtrl.GetCurrentImage(out imagePointer);
                }
                else
                {
                    hr = m_windowlessCtrl9.GetCurrentImage(out imagePointer);
                }
                CheckDsReturnValue("GetSnapshot", hr);

                if (IntPtr.Zero != imagePointer)
                {
                    long currentPosition;
                    string filePath;
                    Bitmap dibBitmap = BitmapFromDIB(imagePointer);
                    // The GDI+ bitmap reads the DIB memory that is freed below, so it is copied
                    // into an independent Bitmap and the wrapper is disposed. If the conversion
                    // failed, ImageInfo is built with a null image.
                    Bitmap bmp = (dibBitmap == null) ? null : new Bitmap(dibBitmap);
                    if (dibBitmap != null) dibBitmap.Dispose();
                    mediaPlayer.GetImageInfo(out currentPosition, out filePath);
                    ImageInfo imageInfo = new ImageInfo(bmp, currentPosition, filePath);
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
                //  Return DIB to CoTaskMemAlloc'ed pointer
                Marshal.FreeCoTaskMem(imagePointer);
            }
        }

        /// <summary>
        /// Only attaches events. A control set after this call is not hooked until
        /// PrepareForPlayback runs again.
        /// </summary>
        public override void PrepareForPlayback()
        {
            addPanelEvents();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Splits the packed DIB into header and pixel pointers, asks GDI+ for a native bitmap over
        /// them, and wraps the native handle with Bitmap's non-public static FromGDIplus, found by
        /// reflection. Returns null if that method is missing, if GDI+ returns a non-zero status,
        /// or if it returns a zero handle.
        /// </summary>
        private static Bitmap BitmapFromDIB(IntPtr pDIB)
        {
            IntPtr pPixelInfo = getPixelInfo(pDIB);
            MethodInfo FPGdipCreateBitmapFromGdiDib = typeof(Bitmap).GetMethod("FromGDIplus", BindingFlags.Static | BindingFlags.NonPublic);

            // Checked before calling GDI+, so no native bitmap is created that could not be
            // wrapped.
            if (FPGdipCreateBitmapFromGdiDib == null)
            {
                return null;
            }

            IntPtr bitmapPointer = IntPtr.Zero;
            int value = GdipCreateBitmapFromGdiDib(pDIB, pPixelInfo, out bitmapPointer);

            if ((value == 0) && (bitmapPointer != IntPtr.Zero))
            {
                return (Bitmap)FPGdipCreateBitmapFromGdiDib.Invoke(null, new object[] { bitmapPointer });
            }

            return null;
        }

        /// <summary>
        /// pBIH points at the BITMAPINFO and pPix at the pixel bits. A return of 0 is the GDI+ Ok
        /// status, and pBitmap then receives the native bitmap.
        /// </summary>
        [DllImportAttribute("GdiPlus.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "GdipCreateBitmapFromGdiDib")]
        private static extern int GdipCreateBitmapFromGdiDib(IntPtr pBIH, IntPtr pPix, out IntPtr pBitmap);

        /// <summary>
        /// Returns the address of the first pixel: start plus biSize plus four bytes per palette
        /// entry. The palette count is biClrUsed, or 2^biBitCount when that is zero at 8 bpp or
        /// less; an 8 bpp DIB with biClrUsed 0 therefore has 256 entries, and its pixels start at
        /// 40 + 1024 = 1064.
        /// </summary>
        private static IntPtr getPixelInfo(IntPtr bmpPtr)
        {
            BITMAPINFOHEADER bitmapInfoHeader = (BITMAPINFOHEADER)Marshal.PtrToStructure(bmpPtr, typeof(BITMAPINFOHEADER));

            // A zero biSizeImage is allowed for uncompressed DIBs, so it is rebuilt from rows
            // padded to 32 bits. Example at 24 bpp and width 641: 641*24 = 15384 bits, plus 31 and
            // masked gives 15392, shifted right by 3 gives 1924 bytes per row, then multiplied by
            // biHeight.
            if (bitmapInfoHeader.biSizeImage == 0)
            {
                bitmapInfoHeader.biSizeImage = (uint)(((bitmapInfoHeader.biWidth * bitmapInfoHeader.biBitCount + 31 & ~31) >> 3) * bitmapInfoHeader.biHeight);
            }

            int palette = (int)bitmapInfoHeader.biClrUsed;

            if ((palette == 0) && (bitmapInfoHeader.biBitCount <= 8))
            {
                palette = 1 << bitmapInfoHeader.biBitCount;
            }

            // Each palette entry is a 4-byte RGBQUAD: 40-byte header plus no palette at 24 bpp
            // puts the pixels at offset 40. The address is computed in 64 bits.
            long pixelAddress = (palette * 4) + (long)bitmapInfoHeader.biSize + bmpPtr.ToInt64();

            return new IntPtr(pixelAddress);
        }

        /// <summary>
        /// Hooks up the display panel events
        /// </summary>
        private void addPanelEvents()
        {
            // The flag stops handlers from being attached twice, which would run each of them
            // twice per event. SystemEvents.DisplaySettingsChanged is static, so this subscription
            // keeps the instance reachable until removePanelEvents runs.
            if (m_displayControl != null && !m_panelEventsRunning)
            {
                CreateLogEntry(TaldaVo.Common.ErrorSeverity.Information, "addPanelEvents", "Hooking up display panel events");
                m_displayControl.Move += new EventHandler(displayWindowControl_ResizeMove);
                m_displayControl.Paint += new PaintEventHandler(displayWindowControl_Paint);
                m_displayControl.Resize += new EventHandler(displayWindowControl_ResizeMove);
                SystemEvents.DisplaySettingsChanged += new EventHandler(systemEvents_DisplaySettingsChanged);
                m_panelEventsRunning = true;
            }
        }

        /// <summary>
        /// Unsubscribing with new delegate instances works because delegate equality compares
        /// target and method. The flag is cleared even when no control is set, so a later
        /// addPanelEvents can attach afresh.
        /// </summary>
        private void removePanelEvents()
        {
            if (m_displayControl != null && m_panelEventsRunning)
            {
                m_displayControl.Resize -= new EventHandler(displayWindowControl_ResizeMove);
                m_displayControl.Move -= new EventHandler(displayWindowControl_ResizeMove);
                m_displayControl.Paint -= new PaintEventHandler(displayWindowControl_Paint);
                SystemEvents.DisplaySettingsChanged -= new EventHandler(systemEvents_DisplaySettingsChanged);
            }
            m_panelEventsRunning = false;
        }

        /// <summary>
        /// Sequential with Pack = 1 so that Marshal.PtrToStructure reads the 40 bytes exactly as
        /// they sit at the front of a DIB. Init stores that marshaled size in biSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BITMAPINFOHEADER // size is 40 bytes
        {
            public uint biSize;           // offset 0..3
            public int biWidth;           // offset 4..7
            public int biHeight;          // offset 8..11
            public ushort biPlanes;       //  offset 12..13
            public ushort biBitCount;     //  offset 14..15
            public uint biCompression;    //  offset 16..19
            public uint biSizeImage;      //  offset 20..23
            public int biXPelsPerMeter;   //  offset 24..27
            public int biYPelsPerMeter;   //  offset 28..31
            public uint biClrUsed;        //  offset 32..35
            public uint biClrImportant;   //  offset 36..39
            public void Init()
            {
                biSize = (UInt32)Marshal.SizeOf(this);
            }
        }

        #region event handlers

        /// <summary>
        /// Has the existing windowless renderer redraw its current frame onto the control's device
        /// context, which windowless rendering relies on during paint. The HDC borrowed from
        /// Graphics is handed back in finally. COM exceptions, including those raised by
        /// CheckDsReturnValue, are logged and do not escape the Paint event.
        /// </summary>
        private void displayWindowControl_Paint(object sender, PaintEventArgs e)
        {
            if (m_windowlessCtrl != null || m_windowlessCtrl9 != null)
            {
                IntPtr hdc = IntPtr.Zero;

                try
                {
                    hdc = e.Graphics.GetHdc();

                    if (hdc != IntPtr.Zero)
                    {
                        int hr;

                        if (m_windowlessCtrl != null)
                        {
                            hr = m_windowlessCtrl.RepaintVideo(m_displayControl.Handle, hdc);

                            CheckDsReturnValue("displayWindowControl_Paint", hr);
                        }
                        else if (m_windowlessCtrl9 != null)
                        {
                            hr = m_windowlessCtrl9.RepaintVideo(m_displayControl.Handle, hdc);

                            CheckDsReturnValue("displayWindowControl_Paint", hr);
                        }
                    }
                }
                catch (System.Runtime.InteropServices.COMException comException)
                {
                    // can occur if there is a problem repainting the video
                    CreateLogEntry(TaldaVo.Common.ErrorSeverity.Error, "displayWindowControl_Paint", "COM exception " + comException.Message);
                }
                finally
                {
                    e.Graphics.ReleaseHdc(hdc);
                }
            }
        }

        /// <summary>
        /// Fits the whole frame back into the control's current client rectangle after each move or
        /// resize, so the picture follows the control.
        /// </summary>
        private void displayWindowControl_ResizeMove(object sender, EventArgs e)
        {
            if (m_windowlessCtrl != null)
            {
                // reset the draw window when the images are resized
                m_windowlessCtrl.SetVideoPosition(null, DsRect.FromRectangle(m_displayControl.ClientRectangle));
            }
            else if (m_windowlessCtrl9 != null)
            {
                // reset the draw window when the images are resized
                m_windowlessCtrl9.SetVideoPosition(null, DsRect.FromRectangle(m_displayControl.ClientRectangle));
            }
        }

        /// <summary>
        /// Tells the active renderer that the screen settings changed so it can adapt to the new
        /// display mode.
        /// </summary>
        private void systemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            int hr;
            if (m_windowlessCtrl != null)
            {
                // when display mode changes, we need to notify the VMR    
                hr = m_windowlessCtrl.DisplayModeChanged();
                CheckDsReturnValue("SystemEvents_DisplaySettingsChanged", hr);
            }
            else if (m_windowlessCtrl9 != null)
            {
                // when display mode changes, we need to notify the VMR    
                hr = m_windowlessCtrl9.DisplayModeChanged();
                CheckDsReturnValue("SystemEvents_DisplaySettingsChanged", hr);
            }
        }

        #endregion

        #endregion

        #region member variables

        /// <summary>
        /// A single CreateVideoRenderer call sets only one of these two: the VMR7 control on the
        /// fallback path, or the VMR9 control otherwise.
        /// </summary>
        private IVMRWindowlessControl m_windowlessCtrl;
        private IVMRWindowlessControl9 m_windowlessCtrl9;
        private System.Windows.Forms.Control m_displayControl;
        /// <summary>
        /// True while this instance's handlers are attached to m_displayControl and to
        /// SystemEvents.
        /// </summary>
        private bool m_panelEventsRunning;

        #endregion

    }
}
