/*
 * Declares platform-invoke entry points for two native libraries. The Direct3D class binds the
 * d3d9.dll functions that create a Direct3D 9 object, in both the plain and the extended form. The
 * Win32 class binds the kernel32 calls that load a module, look up an export by name and release
 * the module handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    public class Direct3D
    {
        [DllImport("d3d9.dll", EntryPoint = "Direct3DCreate9",
            CallingConvention = CallingConvention.StdCall),
         SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern IDirect3D9 Direct3DCreate9(UInt16 SDKVersion);

        /// <summary>
        /// The extended form returns an HRESULT as an int and hands back the interface through the
        /// out parameter, whereas Direct3DCreate9 returns the COM interface directly.
        /// </summary>
        [DllImport("d3d9.dll", EntryPoint = "Direct3DCreate9Ex",
            CallingConvention = CallingConvention.StdCall),
         SuppressUnmanagedCodeSecurity]
        public static extern int Direct3DCreate9Ex(UInt16 SDKVersion, out IDirect3D9Ex ex);
    }

    public class Win32
    {
        [DllImport("kernel32", EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string libraryName);

        /// <summary>
        /// CharSet.Ansi is set because GetProcAddress only accepts an ANSI export name; a zero
        /// result means the export was not found.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        public static extern UIntPtr GetProcAddress(IntPtr hwnd, string procedureName);

        /// <summary>
        /// SetLastError is set so that, after a false return, Marshal.GetLastWin32Error can read
        /// the failure code.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "FreeLibrary", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
