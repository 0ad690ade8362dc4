using System;

namespace System.IO
{
    /// <summary>
    /// The answer a copy progress handler gives through CopyFileEventArgs/CopyStreamEventArgs.
    /// FileEx hands the value back to CopyFileEx/MoveFileWithProgress as the progress routine's
    /// return code, so the values are the native PROGRESS_* codes; ZipCompressedStream stops on
    /// anything but Continue.
    /// </summary>
    public enum CopyFileAction
    {
        Continue = 0,
        Cancel = 1,
        Stop = 2,
        Quiet = 3
    }
}
