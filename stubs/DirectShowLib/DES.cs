// Stand-in for DirectShowLib.DES (DirectShow Editing Services interop), which no registry serves.
// Only the members that the project calls are declared, so the vtable slots are not those of the
// native interface: this builds the callers; reading media needs Windows and the real library.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib.DES
{
    [ComImport, Guid("65bd0710-24d2-4ff7-9324-ed2e5d3abafa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaDet
    {
        [PreserveSig]
        int get_OutputStreams(out int outputStreams);

        [PreserveSig]
        int put_CurrentStream(int stream);

        [PreserveSig]
        int get_StreamType(out Guid streamType);

        [PreserveSig]
        int put_Filename([MarshalAs(UnmanagedType.BStr)] string fileName);

        [PreserveSig]
        int GetBitmapBits(double streamTime, out int bufferSize, [In] IntPtr buffer, int width, int height);

        [PreserveSig]
        int get_StreamMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType mediaType);
    }

    [ComImport, Guid("65bd0711-24d2-4ff7-9324-ed2e5d3abafa")]
    public class MediaDet
    {
    }
}
