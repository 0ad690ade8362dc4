using System;

namespace System.IO
{
    /// <summary>
    /// Flags for FileEx.Copy, passed on as the copyFlags of CopyFileEx (COPY_FILE_* bits).
    /// </summary>
    [Flags]
    public enum CopyFileOptions
    {
        None = 0,
        FailIfDestinationExists = 0x1,
        Restartable = 0x2,
        AllowDecryptedDestination = 0x8,
        NoBuffering = 0x1000,
        /// <summary>
        /// CopyFileEx replaces an existing destination unless FailIfDestinationExists is set, so
        /// this adds no bit.
        /// </summary>
        Overwrite = None,
        /// <summary>
        /// FileEx raises no exception of its own for a full destination, so this adds no bit.
        /// </summary>
        DontRaiseFullException = None
    }
}
