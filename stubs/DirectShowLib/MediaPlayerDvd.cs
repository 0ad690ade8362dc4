// Stand-in for DirectShowLib's DVD and GMFBridge (GDCL) interop, which no registry serves: the
// members that the media player (TaldaVo.ConnectLink.MediaPlayer) calls, written from its calls. Only the called members are
// declared, so the vtable slots are not those of the native interfaces: this builds the callers;
// DVD playback and bridged capture need Windows, the native filters and the real interop library.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib.Dvd
{
    public enum DvdDomain
    {
        FirstPlay = 1,
        VideoManagerMenu = 2,
        VideoTitleSetMenu = 3,
        Title = 4,
        Stop = 5
    }

    [Flags]
    public enum DvdCmdFlags
    {
        None = 0x00000000,
        Flush = 0x00000001,
        SendEvents = 0x00000002,
        Block = 0x00000004,
        StartWhenRendered = 0x00000008,
        EndAfterRendered = 0x00000010
    }

    public enum DvdOptionFlag
    {
        ResetOnStop = 1,
        NotifyParentalLevelChange = 2,
        HmsfTimeCodeEvents = 3
    }

    [Flags]
    public enum ValidUOPFlag
    {
        None = 0
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DvdHMSFTimeCode
    {
        public byte bHours;
        public byte bMinutes;
        public byte bSeconds;
        public byte bFrames;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DvdPlaybackLocation2
    {
        public int TitleNum;
        public int ChapterNum;
        public DvdHMSFTimeCode TimeCode;
        public int TimeCodeFlags;
    }

    [ComImport, Guid("5a4a97e4-94ee-4a55-9751-74b5643aa27d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvdCmd
    {
    }

    [ComImport, Guid("33bc7430-eec0-11d2-8201-00a0c9d74842"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvdControl2
    {
        [PreserveSig]
        int PlayTitle([In] int title, [In] DvdCmdFlags flags, [Out] out IDvdCmd command);

        [PreserveSig]
        int PlayChapterInTitle([In] int title, [In] int chapter, [In] DvdCmdFlags flags, [Out] out IDvdCmd command);

        [PreserveSig]
        int SelectAndActivateButton([In] int button);

        [PreserveSig]
        int SetOption([In] DvdOptionFlag flag, [In, MarshalAs(UnmanagedType.Bool)] bool state);
    }

    [ComImport, Guid("34151510-eec0-11d2-8201-00a0c9d74842"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvdInfo2
    {
        [PreserveSig]
        int GetCurrentDomain([Out] out DvdDomain domain);

        [PreserveSig]
        int GetCurrentLocation([Out] out DvdPlaybackLocation2 location);

        [PreserveSig]
        int GetCurrentUOPS([Out] out ValidUOPFlag uops);
    }
}

namespace DirectShowLib.GDCL
{
    public enum eFormatType
    {
        Uncompressed = 0,
        MuxInputs = 1,
        Any = 2
    }

    /// <summary>
    /// The GMFBridge controller (the same object as GMFBridgeLib's), declared with DirectShowLib
    /// types and HRESULT returns.
    /// </summary>
    [ComImport, Guid("8c4d8054-fcba-4783-865a-7e8b3c814011"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IGMFBridgeController
    {
        [PreserveSig]
        int AddStream([In, MarshalAs(UnmanagedType.Bool)] bool isVideo, [In] eFormatType allowedTypes, [In, MarshalAs(UnmanagedType.Bool)] bool discardUnconnected);

        [PreserveSig]
        int InsertSinkFilter([In] IGraphBuilder graph, [Out] out IBaseFilter sinkFilter);

        [PreserveSig]
        int InsertSourceFilter([In] IBaseFilter sourceGraphSinkFilter, [In] IGraphBuilder renderGraph, [Out] out IBaseFilter sourceFilter);

        [PreserveSig]
        int BridgeGraphs([In] IBaseFilter sourceGraphSinkFilter, [In] IBaseFilter renderGraphSourceFilter);
    }

    [ComImport, Guid("08e3287f-3a5c-47e9-8179-a9e9221a5cde")]
    public class GMFBridgeController
    {
    }
}
