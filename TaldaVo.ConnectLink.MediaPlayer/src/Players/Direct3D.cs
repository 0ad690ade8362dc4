using System.Runtime.InteropServices;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    // The Direct3D 9 objects that Direct3DInterop creates. No member is called, so none is declared.

    [ComImport, Guid("81bdcbca-64d4-426d-ae8d-ad0147f4275c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDirect3D9
    {
    }

    [ComImport, Guid("02177241-69fc-400c-8ff1-93a44df6861d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDirect3D9Ex : IDirect3D9
    {
    }
}
