// Stand-in for DirectShowLib (DirectShow COM interop), which no registry serves: the structures,
// enums and helpers that the project calls.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public enum FilterState
    {
        Stopped = 0,
        Paused = 1,
        Running = 2
    }

    public enum EventCode
    {
        Complete = 0x01,
        ErrorAbort = 0x03,
        Time = 0x04,
        DvdDomainChange = 0x101,
        DvdTitleChange = 0x102,
        DvdChapterStart = 0x103,
        DvdCurrentTime = 0x10b,
        DvdError = 0x10c,
        DvdWarning = 0x10d,
        DvdCurrentHmsfTime = 0x11a
    }

    [Flags]
    public enum AMSeekingSeekingFlags
    {
        NoPositioning = 0x00,
        AbsolutePositioning = 0x01
    }

    public enum VMR9Mode
    {
        Windowed = 0x01,
        Windowless = 0x02,
        Renderless = 0x04
    }

    /// <summary>A 64-bit value passed by reference, or null.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DsLong
    {
        private long m_value;

        public DsLong(long value)
        {
            m_value = value;
        }

        public static implicit operator DsLong(long value)
        {
            return new DsLong(value);
        }

        public long ToInt64()
        {
            return m_value;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public class DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public static DsRect FromRectangle(Rectangle rectangle)
        {
            return new DsRect { left = rectangle.Left, top = rectangle.Top, right = rectangle.Right, bottom = rectangle.Bottom };
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)]
        public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    public static partial class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
    }

    public static partial class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }

    public static partial class DsError
    {
        /// <summary>Throws the exception that a failed HRESULT stands for; success codes pass.</summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsUtils
    {
        /// <summary>Frees the format block and releases the object that a media type holds.</summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null)
            {
                return;
            }

            if (mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
                mediaType.formatSize = 0;
            }

            if (mediaType.unkPtr != IntPtr.Zero)
            {
                Marshal.Release(mediaType.unkPtr);
                mediaType.unkPtr = IntPtr.Zero;
            }
        }
    }
}
