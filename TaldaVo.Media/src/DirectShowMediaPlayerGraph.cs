using System;
using System.Drawing;
using DirectShowLib;
using TaldaVo.Common;

namespace TaldaVo.Media
{
    /// <summary>
    /// Building of the playback graph: the source is rendered into a windowless VMR9 that draws on
    /// the display control, and graph events are posted to the message form.
    /// </summary>
    public partial class DirectShowMediaPlayer
    {
        private void CreateGraph()
        {
            CreateLogEntry(ErrorSeverity.Verbose, "CreateGraph", "Building DirectShow graph");

            m_graphBuilder = (IGraphBuilder)new FilterGraph();

            m_vmr9Filter = (IBaseFilter)new VideoMixingRenderer9();
            CheckDSReturnValue("CreateGraph", m_graphBuilder.AddFilter(m_vmr9Filter, "Video Mixing Renderer 9"));
            CheckDSReturnValue("CreateGraph", ((IVMRFilterConfig9)m_vmr9Filter).SetRenderingMode(VMR9Mode.Windowless));

            m_windowlessCtrl = (IVMRWindowlessControl9)m_vmr9Filter;
            CheckDSReturnValue("CreateGraph", m_windowlessCtrl.SetVideoClippingWindow(m_displayWindowControl.Handle));

            CheckDSReturnValue("CreateGraph", m_graphBuilder.RenderFile(m_currentSource.LocalPath, null));

            m_mediaControl = (IMediaControl)m_graphBuilder;
            m_mediaSeeking = (IMediaSeeking)m_graphBuilder;
            m_mediaEventEx = (IMediaEventEx)m_graphBuilder;

            // Frame stepping is offered only when the graph says it can step one frame.
            m_frameStep = m_graphBuilder as IVideoFrameStep;
            if (null != m_frameStep && m_frameStep.CanStep(0, null) != 0)
            {
                m_frameStep = null;
            }

            if (null == m_graphMessageForm)
            {
                m_graphMessageForm = new GraphMessageForm();
            }
            m_graphMessageForm.WindowsMessageReceived += new EventHandler<WindowsMessageEventArgs>(graph_WindowsMessageReceived);
            CheckDSReturnValue("CreateGraph", m_mediaEventEx.SetNotifyWindow(m_graphMessageForm.Handle, WMGraphNotify, IntPtr.Zero));

            int width, height, aspectWidth, aspectHeight;
            CheckDSReturnValue("CreateGraph", m_windowlessCtrl.GetNativeVideoSize(out width, out height, out aspectWidth, out aspectHeight));
            m_videoSize = new Size(width, height);

            // DestroyGraph removed the panel handlers, so they are attached again for this graph.
            RemovePanelEvents();
            AddPanelEvents();
            m_windowlessCtrl.SetVideoPosition(null, DsRect.FromRectangle(m_displayWindowControl.ClientRectangle));

            CreateLogEntry(ErrorSeverity.Verbose, "CreateGraph", "DirectShow graph complete");
        }
    }
}
