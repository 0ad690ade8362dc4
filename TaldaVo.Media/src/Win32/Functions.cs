using System;
using System.Runtime.InteropServices;

namespace TaldaVo.Win32
{
    /// <summary>
    /// Windows calls shared by the TaldaVo libraries.
    /// </summary>
    public static partial class Functions
    {
        /// <summary>
        /// Copies length bytes from source to destination.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr destination, IntPtr source, int length);
    }
}
