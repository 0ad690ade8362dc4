// Stand-in for DirectShowLib (DirectShow COM interop), which no registry serves: the interfaces,
// coclasses, structures, enums and helpers that the media player (TaldaVo.ConnectLink.MediaPlayer) calls, written from its
// calls. Only the called members are declared, so the vtable slots are not those of the native
// interfaces: this builds the callers; playing, capturing and ripping need Windows and the real
// interop library.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [ComImport, Guid("56a86891-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
        [PreserveSig]
        int Disconnect();

        [PreserveSig]
        int ConnectedTo([Out] out IPin pin);

        [PreserveSig]
        int ConnectionMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType mediaType);

        [PreserveSig]
        int QueryPinInfo([Out] out PinInfo pinInfo);

        [PreserveSig]
        int QueryDirection([Out] out PinDirection direction);

        [PreserveSig]
        int EnumMediaTypes([Out] out IEnumMediaTypes mediaTypes);
    }

    [ComImport, Guid("56a86892-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPins
    {
        [PreserveSig]
        int Next([In] int count, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IPin[] pins, [In] IntPtr fetched);
    }

    [ComImport, Guid("89c31040-846b-11ce-97d3-00aa0055595a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumMediaTypes
    {
        [PreserveSig]
        int Next([In] int count, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] AMMediaType[] mediaTypes, [In] IntPtr fetched);

        [PreserveSig]
        int Reset();
    }

    [ComImport, Guid("56a86893-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumFilters
    {
        [PreserveSig]
        int Next([In] int count, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IBaseFilter[] filters, [In] IntPtr fetched);

        [PreserveSig]
        int Reset();
    }

    [ComImport, Guid("93e5a4e0-2d50-11d2-abfa-00a0c9c6e38d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICaptureGraphBuilder2
    {
        [PreserveSig]
        int SetFiltergraph([In] IGraphBuilder graph);

        [PreserveSig]
        int SetOutputFileName([In, MarshalAs(UnmanagedType.LPStruct)] Guid type, [In, MarshalAs(UnmanagedType.LPWStr)] string file,
            [Out] out IBaseFilter multiplexer, [Out] out IFileSinkFilter sink);

        [PreserveSig]
        int RenderStream([In] DsGuid category, [In] DsGuid type,
            [In, MarshalAs(UnmanagedType.IUnknown)] object source, [In] IBaseFilter compressor, [In] IBaseFilter renderer);

        [PreserveSig]
        int FindPin([In, MarshalAs(UnmanagedType.IUnknown)] object source, [In] PinDirection direction,
            [In] DsGuid category, [In] DsGuid type,
            [In, MarshalAs(UnmanagedType.Bool)] bool unconnected, [In] int index, [Out] out IPin pin);
    }

    [ComImport, Guid("56a868b3-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicAudio
    {
        [PreserveSig]
        int put_Volume([In] int volume);

        [PreserveSig]
        int get_Volume([Out] out int volume);

        [PreserveSig]
        int put_Balance([In] int balance);

        [PreserveSig]
        int get_Balance([Out] out int balance);
    }

    [ComImport, Guid("56a868b5-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicVideo
    {
        [PreserveSig]
        int GetVideoSize([Out] out int width, [Out] out int height);
    }

    [ComImport, Guid("56a868b4-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVideoWindow
    {
        [PreserveSig]
        int put_WindowStyle([In] WindowStyle windowStyle);

        [PreserveSig]
        int get_WindowStyle([Out] out WindowStyle windowStyle);

        [PreserveSig]
        int put_AutoShow([In] OABool autoShow);

        [PreserveSig]
        int put_WindowState([In] WindowState windowState);

        [PreserveSig]
        int put_Visible([In] OABool visible);

        [PreserveSig]
        int put_Owner([In] IntPtr owner);

        [PreserveSig]
        int SetWindowPosition([In] int left, [In] int top, [In] int width, [In] int height);
    }

    [ComImport, Guid("6b652fff-11fe-4fce-92ad-0266b5d7c78f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabber
    {
        [PreserveSig]
        int SetMediaType([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType mediaType);

        [PreserveSig]
        int GetConnectedMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType mediaType);

        [PreserveSig]
        int SetBufferSamples([In, MarshalAs(UnmanagedType.Bool)] bool bufferThem);

        [PreserveSig]
        int GetCurrentBuffer(ref int bufferSize, [In] IntPtr buffer);
    }

    [ComImport, Guid("9e5530c5-7034-48b4-bb46-0b8a6efc8e36"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRFilterConfig
    {
        [PreserveSig]
        int SetNumberOfStreams([In] int streams);

        [PreserveSig]
        int SetRenderingMode([In] VMRMode mode);
    }

    [ComImport, Guid("0eb1088c-4dcd-46f0-878f-39dae86a51b7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRWindowlessControl
    {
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

    [ComImport, Guid("c6e13340-30ac-11d0-a18c-00a0c9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMStreamConfig
    {
        [PreserveSig]
        int SetFormat([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType mediaType);

        [PreserveSig]
        int GetFormat([Out] out AMMediaType mediaType);

        [PreserveSig]
        int GetNumberOfCapabilities([Out] out int count, [Out] out int size);

        [PreserveSig]
        int GetStreamCaps([In] int index, [Out] out AMMediaType mediaType, [In] IntPtr streamConfigCaps);
    }

    [ComImport, Guid("c6e13360-30ac-11d0-a18c-00a0c9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMVideoProcAmp
    {
        [PreserveSig]
        int GetRange([In] VideoProcAmpProperty property, [Out] out int min, [Out] out int max, [Out] out int steppingDelta,
            [Out] out int defaultValue, [Out] out VideoProcAmpFlags capsFlags);

        [PreserveSig]
        int Set([In] VideoProcAmpProperty property, [In] int value, [In] VideoProcAmpFlags flags);

        [PreserveSig]
        int Get([In] VideoProcAmpProperty property, [Out] out int value, [Out] out VideoProcAmpFlags flags);
    }

    [ComImport, Guid("c6e13350-30ac-11d0-a18c-00a0c9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMAnalogVideoDecoder
    {
        [PreserveSig]
        int put_TVFormat([In] AnalogVideoStandard standard);

        [PreserveSig]
        int get_TVFormat([Out] out AnalogVideoStandard standard);
    }

    [ComImport, Guid("c6e13380-30ac-11d0-a18c-00a0c9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMCrossbar
    {
        [PreserveSig]
        int Route([In] int outputPinIndex, [In] int inputPinIndex);
    }

    [ComImport, Guid("54c39221-8380-11d0-b3f0-00aa003761c5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMAudioInputMixer
    {
        [PreserveSig]
        int put_Enable([In, MarshalAs(UnmanagedType.Bool)] bool enable);

        [PreserveSig]
        int put_MixLevel([In] double level);
    }

    [ComImport, Guid("56ed71a0-af5f-11d0-b3f0-00aa003761c5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMBufferNegotiation
    {
        [PreserveSig]
        int SuggestAllocatorProperties([In] AllocatorProperties properties);
    }

    [ComImport, Guid("c6e13343-30ac-11d0-a18c-00a0c9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMVideoCompression
    {
        [PreserveSig]
        int put_Quality([In] double quality);
    }

    [ComImport, Guid("632105fa-072e-11d3-8af9-00c04fb6bd3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMGraphStreams
    {
        [PreserveSig]
        int SyncUsingStreamOffset([In, MarshalAs(UnmanagedType.Bool)] bool useStreamOffset);
    }

    [ComImport, Guid("5acd6aa0-f482-11ce-8b67-00aa00a3f1a6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConfigAviMux
    {
        [PreserveSig]
        int SetMasterStream([In] int stream);
    }

    [ComImport, Guid("a2104830-7c70-11cf-8bce-00aa00a3f1a6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileSinkFilter
    {
    }

    [ComImport, Guid("00855b90-ce1b-11d0-bd4f-00a0c911ce86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileSinkFilter2
    {
        [PreserveSig]
        int SetFileName([In, MarshalAs(UnmanagedType.LPWStr)] string fileName, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType mediaType);
    }

    [ComImport, Guid("56a868a6-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileSourceFilter
    {
        [PreserveSig]
        int Load([In, MarshalAs(UnmanagedType.LPWStr)] string fileName, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType mediaType);
    }

    [ComImport, Guid("bf87b6e1-8c27-11d0-b3f0-00aa003761c5")]
    public class CaptureGraphBuilder2
    {
    }

    [ComImport, Guid("e436ebb3-524f-11ce-9f53-0020af0ba770")]
    public class GraphBuilder
    {
    }

    [ComImport, Guid("c1f400a0-3f08-11d3-9f0b-006008039e37")]
    public class SampleGrabber
    {
    }

    [ComImport, Guid("b87beb7b-8d29-423f-ae4d-6582c10175ac")]
    public class VideoMixingRenderer
    {
    }

    [ComImport, Guid("9b8c4620-2c1a-11d0-8493-00a02438ad48")]
    public class DVDNavigator
    {
    }

    [ComImport, Guid("e2510970-f137-11ce-8b67-00aa00a3f1a6")]
    public class AviMuxClass
    {
    }

    public enum PinDirection
    {
        Input = 0,
        Output = 1
    }

    public enum PinConnectedStatus
    {
        Unconnected = 0,
        Connected = 1
    }

    [Flags]
    public enum AMSeekingSeekingCapabilities
    {
        None = 0,
        CanSeekAbsolute = 0x001,
        CanSeekForwards = 0x002,
        CanSeekBackwards = 0x004,
        CanGetCurrentPos = 0x008,
        CanGetStopPos = 0x010,
        CanGetDuration = 0x020,
        CanPlayBackwards = 0x040
    }

    [Flags]
    public enum AnalogVideoStandard
    {
        None = 0x00000000,
        NTSC_M = 0x00000001,
        NTSC_M_J = 0x00000002,
        NTSC_433 = 0x00000004,
        PAL_B = 0x00000010,
        PAL_D = 0x00000020,
        PAL_G = 0x00000040,
        PAL_H = 0x00000080,
        PAL_I = 0x00000100,
        PAL_M = 0x00000200,
        PAL_N = 0x00000400,
        PAL_60 = 0x00000800,
        NTSCMask = 0x00000007,
        PALMask = 0x00100ff0
    }

    public enum VideoProcAmpProperty
    {
        Brightness = 0,
        Contrast = 1,
        Hue = 2,
        Saturation = 3,
        Sharpness = 4
    }

    [Flags]
    public enum VideoProcAmpFlags
    {
        None = 0,
        Auto = 0x0001,
        Manual = 0x0002
    }

    [Flags]
    public enum VMRMode
    {
        Windowed = 0x01,
        Windowless = 0x02,
        Renderless = 0x04
    }

    [Flags]
    public enum WindowStyle
    {
        Child = 0x40000000,
        ClipSiblings = 0x04000000,
        ClipChildren = 0x02000000,
        Visible = 0x10000000,
        MinimizeBox = 0x00020000
    }

    public enum OABool
    {
        False = 0,
        True = -1
    }

    public enum WindowState
    {
        Hide = 0
    }

    /// <summary>A GUID passed by reference, or null.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DsGuid
    {
        private Guid m_guid;

        public DsGuid(Guid guid)
        {
            m_guid = guid;
        }

        public static implicit operator DsGuid(Guid guid)
        {
            return new DsGuid(guid);
        }

        public Guid ToGuid()
        {
            return m_guid;
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PinInfo
    {
        [MarshalAs(UnmanagedType.Interface)]
        public IBaseFilter filter;
        public PinDirection dir;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string name;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FilterInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string achName;
        [MarshalAs(UnmanagedType.IUnknown)]
        public object pGraph;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader2
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public int InterlaceFlags;
        public int CopyProtectFlags;
        public int PictAspectRatioX;
        public int PictAspectRatioY;
        public int ControlFlags;
        public int Reserved2;
        public BitmapInfoHeader BmiHeader;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class WaveFormatEx
    {
        public short wFormatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoStreamConfigCaps
    {
        public Guid Guid;
        public AnalogVideoStandard VideoStandard;
        public int InputSizeWidth;
        public int InputSizeHeight;
        public int MinCroppingSizeWidth;
        public int MinCroppingSizeHeight;
        public int MaxCroppingSizeWidth;
        public int MaxCroppingSizeHeight;
        public int CropGranularityX;
        public int CropGranularityY;
        public int CropAlignX;
        public int CropAlignY;
        public int MinOutputSizeWidth;
        public int MinOutputSizeHeight;
        public int MaxOutputSizeWidth;
        public int MaxOutputSizeHeight;
        public int OutputGranularityX;
        public int OutputGranularityY;
        public int StretchTapsX;
        public int StretchTapsY;
        public int ShrinkTapsX;
        public int ShrinkTapsY;
        public long MinFrameInterval;
        public long MaxFrameInterval;
        public int MinBitsPerSecond;
        public int MaxBitsPerSecond;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AllocatorProperties
    {
        public int cBuffers;
        public int cbBuffer;
        public int cbAlign;
        public int cbPrefix;
    }

    public static class FilterCategory
    {
        public static readonly Guid AudioInputDevice = new Guid("33d9a762-90c8-11d0-bd43-00a0c911ce86");
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
        public static readonly Guid AMKSCrossbar = new Guid("a799a801-a46d-11d0-a18c-00a02401dcd4");
        public static readonly Guid AudioCompressorCategory = new Guid("33d9a761-90c8-11d0-bd43-00a0c911ce86");
        public static readonly Guid VideoCompressorCategory = new Guid("33d9a760-90c8-11d0-bd43-00a0c911ce86");
        public static readonly Guid LegacyAmFilterCategory = new Guid("083863f1-70de-11d0-bd40-00a0c911ce86");
    }

    public static class MediaSubType
    {
        public static readonly Guid Avi = new Guid("e436eb88-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid Mpeg2Video = new Guid("e06d8026-db46-11cf-b4d1-00805f6cbbea");
        public static readonly Guid Mpeg2Audio = new Guid("e06d802b-db46-11cf-b4d1-00805f6cbbea");
        public static readonly Guid DolbyAC3 = new Guid("e06d802c-db46-11cf-b4d1-00805f6cbbea");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
    }

    public static class TimeFormat
    {
        public static readonly Guid None = Guid.Empty;
        public static readonly Guid Frame = new Guid("7b785570-8c82-11cf-bc0c-00aa00b68b52");
        public static readonly Guid Byte = new Guid("7b785571-8c82-11cf-bc0c-00aa00b68b52");
        public static readonly Guid Sample = new Guid("7b785572-8c82-11cf-bc0c-00aa00b68b52");
        public static readonly Guid Field = new Guid("7b785573-8c82-11cf-bc0c-00aa00b68b52");
        public static readonly Guid MediaTime = new Guid("7b785574-8c82-11cf-bc0c-00aa00b68b52");
    }

    /// <summary>
    /// The names of the GUIDs that the constant classes hold, for logs; others show as the GUID.
    /// </summary>
    public static class DsToString
    {
        public static string MediaTypeToString(Guid guid)
        {
            return NameIn(typeof(MediaType), guid);
        }

        public static string MediaSubTypeToString(Guid guid)
        {
            return NameIn(typeof(MediaSubType), guid);
        }

        public static string MediaFormatTypeToString(Guid guid)
        {
            return NameIn(typeof(FormatType), guid);
        }

        private static string NameIn(Type constants, Guid guid)
        {
            foreach (System.Reflection.FieldInfo field in constants.GetFields())
            {
                if (field.FieldType == typeof(Guid) && (Guid)field.GetValue(null) == guid)
                {
                    return field.Name;
                }
            }
            return guid.ToString();
        }
    }

    /// <summary>
    /// Registers a filter graph in the running object table while it lives, so that a graph
    /// viewer can attach to it.
    /// </summary>
    public class DsROTEntry : IDisposable
    {
        private const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 1;
        private int m_cookie;

        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(int reserved, out System.Runtime.InteropServices.ComTypes.IRunningObjectTable table);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int CreateItemMoniker(string delimiter, string item, out System.Runtime.InteropServices.ComTypes.IMoniker moniker);

        public DsROTEntry(object graph)
        {
            System.Runtime.InteropServices.ComTypes.IRunningObjectTable table;
            DsError.ThrowExceptionForHR(GetRunningObjectTable(0, out table));
            try
            {
                IntPtr unknown = Marshal.GetIUnknownForObject(graph);
                string item = string.Format("FilterGraph {0:x8} pid {1:x8}", unknown.ToInt64(), System.Diagnostics.Process.GetCurrentProcess().Id);
                Marshal.Release(unknown);
                System.Runtime.InteropServices.ComTypes.IMoniker moniker;
                DsError.ThrowExceptionForHR(CreateItemMoniker("!", item, out moniker));
                m_cookie = table.Register(ROTFLAGS_REGISTRATIONKEEPSALIVE, graph, moniker);
                Marshal.ReleaseComObject(moniker);
            }
            finally
            {
                Marshal.ReleaseComObject(table);
            }
        }

        public void Dispose()
        {
            if (m_cookie == 0)
            {
                return;
            }
            System.Runtime.InteropServices.ComTypes.IRunningObjectTable table;
            if (GetRunningObjectTable(0, out table) == 0)
            {
                table.Revoke(m_cookie);
                Marshal.ReleaseComObject(table);
            }
            m_cookie = 0;
        }
    }

    [ComImport, Guid("29840822-5b84-11d0-bd3b-00a0c911ce86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICreateDevEnum
    {
        [PreserveSig]
        int CreateClassEnumerator([In, MarshalAs(UnmanagedType.LPStruct)] Guid category,
            [Out] out System.Runtime.InteropServices.ComTypes.IEnumMoniker enumerator, [In] int flags);
    }

    [ComImport, Guid("55272a00-42cb-11ce-8135-00aa004bb851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyBag
    {
        [PreserveSig]
        int Read([In, MarshalAs(UnmanagedType.LPWStr)] string propertyName, [Out, MarshalAs(UnmanagedType.Struct)] out object value, [In] IntPtr errorLog);
    }

    [ComImport, Guid("62be5d10-60eb-11d0-bd3b-00a0c911ce86")]
    internal class CreateDevEnum
    {
    }

    /// <summary>
    /// A device of a filter category, found through the system device enumerator: its moniker,
    /// the moniker's display name as its path, and its friendly name.
    /// </summary>
    public class DsDevice
    {
        public DsDevice(System.Runtime.InteropServices.ComTypes.IMoniker moniker)
        {
            Mon = moniker;
        }

        public System.Runtime.InteropServices.ComTypes.IMoniker Mon { get; private set; }

        public string DevicePath
        {
            get
            {
                string name;
                Mon.GetDisplayName(null, null, out name);
                return name;
            }
        }

        public string Name
        {
            get
            {
                object bag;
                Guid bagId = typeof(IPropertyBag).GUID;
                Mon.BindToStorage(null, null, ref bagId, out bag);
                try
                {
                    object value;
                    int hr = ((IPropertyBag)bag).Read("FriendlyName", out value, IntPtr.Zero);
                    return hr == 0 ? value as string : null;
                }
                finally
                {
                    Marshal.ReleaseComObject(bag);
                }
            }
        }

        /// <summary>
        /// The devices of the category; none when the category is empty (S_FALSE).
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            System.Collections.Generic.List<DsDevice> devices = new System.Collections.Generic.List<DsDevice>();
            ICreateDevEnum devEnum = (ICreateDevEnum)new CreateDevEnum();
            try
            {
                System.Runtime.InteropServices.ComTypes.IEnumMoniker enumerator;
                int hr = devEnum.CreateClassEnumerator(category, out enumerator, 0);
                DsError.ThrowExceptionForHR(hr);
                if (hr == 0 && enumerator != null)
                {
                    System.Runtime.InteropServices.ComTypes.IMoniker[] monikers = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
                    while (enumerator.Next(1, monikers, IntPtr.Zero) == 0)
                    {
                        devices.Add(new DsDevice(monikers[0]));
                    }
                    Marshal.ReleaseComObject(enumerator);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(devEnum);
            }
            return devices.ToArray();
        }
    }
}
