// Stand-in for DirectShowLib (DirectShow COM interop), which no registry serves. Only the members that
// the project calls are declared, so the vtable slots are not those of the native interfaces: this
// builds the callers; playing media needs Windows and the real interop library.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        [PreserveSig]
        int GetClassID([Out] out Guid classId);

        [PreserveSig]
        int EnumPins([Out] out IEnumPins pins);

        [PreserveSig]
        int FindPin([In, MarshalAs(UnmanagedType.LPWStr)] string id, [Out] out IPin pin);

        [PreserveSig]
        int QueryFilterInfo([Out] out FilterInfo info);
    }

    [ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder
    {
        [PreserveSig]
        int AddFilter([In] IBaseFilter filter, [In, MarshalAs(UnmanagedType.LPWStr)] string name);

        [PreserveSig]
        int RemoveFilter([In] IBaseFilter filter);

        [PreserveSig]
        int EnumFilters([Out] out IEnumFilters filters);

        [PreserveSig]
        int FindFilterByName([In, MarshalAs(UnmanagedType.LPWStr)] string name, [Out] out IBaseFilter filter);

        [PreserveSig]
        int Connect([In] IPin output, [In] IPin input);

        [PreserveSig]
        int Render([In] IPin output);

        [PreserveSig]
        int RenderFile([In, MarshalAs(UnmanagedType.LPWStr)] string file, [In, MarshalAs(UnmanagedType.LPWStr)] string playList);

        [PreserveSig]
        int AddSourceFilter([In, MarshalAs(UnmanagedType.LPWStr)] string fileName, [In, MarshalAs(UnmanagedType.LPWStr)] string filterName,
            [Out] out IBaseFilter filter);
    }

    [ComImport, Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaControl
    {
        [PreserveSig]
        int Run();

        [PreserveSig]
        int Pause();

        [PreserveSig]
        int Stop();

        [PreserveSig]
        int GetState([In] int msTimeout, [Out] out FilterState filterState);
    }

    [ComImport, Guid("56a868c0-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaEventEx
    {
        [PreserveSig]
        int GetEvent([Out] out EventCode eventCode, [Out] out IntPtr param1, [Out] out IntPtr param2, [In] int msTimeout);

        [PreserveSig]
        int FreeEventParams([In] EventCode eventCode, [In] IntPtr param1, [In] IntPtr param2);

        [PreserveSig]
        int SetNotifyWindow([In] IntPtr hwnd, [In] int msg, [In] IntPtr instanceData);

        [PreserveSig]
        int SetNotifyFlags([In] int noNotifyFlags);
    }

    [ComImport, Guid("36b73880-c2c8-11cf-8b46-00805f6cef60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSeeking
    {
        [PreserveSig]
        int GetCapabilities([Out] out AMSeekingSeekingCapabilities capabilities);

        [PreserveSig]
        int GetTimeFormat([Out] out Guid format);

        [PreserveSig]
        int SetTimeFormat([In, MarshalAs(UnmanagedType.LPStruct)] Guid format);

        [PreserveSig]
        int GetDuration([Out] out long duration);

        [PreserveSig]
        int GetCurrentPosition([Out] out long current);

        [PreserveSig]
        int SetPositions([In, Out, MarshalAs(UnmanagedType.LPStruct)] DsLong current, [In] AMSeekingSeekingFlags currentFlags,
            [In, Out, MarshalAs(UnmanagedType.LPStruct)] DsLong stop, [In] AMSeekingSeekingFlags stopFlags);

        [PreserveSig]
        int SetRate([In] double rate);
    }

    [ComImport, Guid("e46a9787-2b71-444d-a4b5-1fab7b708d6a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoFrameStep
    {
        [PreserveSig]
        int Step([In] int frames, [In, MarshalAs(UnmanagedType.IUnknown)] object stepObject);

        [PreserveSig]
        int CanStep([In] int multiple, [In, MarshalAs(UnmanagedType.IUnknown)] object stepObject);
    }

    [ComImport, Guid("5a804648-4f66-4867-9c43-4f5c822cf1b8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRFilterConfig9
    {
        [PreserveSig]
        int SetNumberOfStreams([In] int streams);

        [PreserveSig]
        int SetRenderingMode([In] VMR9Mode mode);
    }

    [ComImport, Guid("8f537d09-f85e-4414-b23b-502e54c79927"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRWindowlessControl9
    {
        [PreserveSig]
        int GetNativeVideoSize([Out] out int width, [Out] out int height, [Out] out int arWidth, [Out] out int arHeight);

        [PreserveSig]
        int SetVideoPosition([In] DsRect source, [In] DsRect destination);

        [PreserveSig]
        int SetVideoClippingWindow([In] IntPtr hwnd);

        [PreserveSig]
        int RepaintVideo([In] IntPtr hwnd, [In] IntPtr hdc);

        [PreserveSig]
        int DisplayModeChanged();

        [PreserveSig]
        int GetCurrentImage([Out] out IntPtr dib);
    }

    [ComImport, Guid("e436ebb3-524f-11ce-9f53-0020af0ba770")]
    public class FilterGraph
    {
    }

    [ComImport, Guid("51b4abf3-748f-4e3b-a276-c828330e926a")]
    public class VideoMixingRenderer9
    {
    }
}
