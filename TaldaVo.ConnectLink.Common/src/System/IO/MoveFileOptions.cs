using System;

namespace System.IO
{
    /// <summary>
    /// Contains attributes for moving files.
    /// <remarks>
    /// Used only on platforms using the NTFS file systems. This parameter can include any combination of the following values in any order
    /// except that MOVEFILE_REPLACE_EXISTING cannot be combined with MOVEFILE_CREATE_HARDLINK.
    /// </remarks>
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa365240(v=vs.85).aspx
    /// </summary>
    [Flags]
    public enum MoveFileOptions
    {
        /// <summary>
        /// No options.
        /// </summary>
        None = 0,
        /// <summary>
        /// The function fails if the source file is a link source but the file cannot be tracked after the move.
        /// </summary>
        MOVEFILE_FAIL_IF_NOT_TRACKABLE = 0x20,
        /// <summary>
        /// The file is not moved until the operating system is restarted.
        /// </summary>
        MOVEFILE_DELAY_UNTIL_REBOOT = 0x4,
        /// <summary>
        /// Wait until the file has been copied to the target before returning.
        /// </summary>
        MOVEFILE_WRITE_THROUGH = 0x8,
        /// <summary>
        /// If the file is moved to a different volume, the move is simulated by copying and deleting the file.
        /// </summary>
        MOVEFILE_COPY_ALLOWED = 0x2,
        /// <summary>
        /// Reserved for future use.
        /// </summary>
        MOVEFILE_CREATE_HARDLINK = 0x10,
        /// <summary>
        /// If a file of the same name as the target already exists, it will be overwritten.
        /// </summary>
        MOVEFILE_REPLACE_EXISTING = 0x1,
        /// <summary>
        /// Replaces an existing target, allows copying across volumes and waits until the data is written.
        /// </summary>
        All = MOVEFILE_REPLACE_EXISTING + MOVEFILE_COPY_ALLOWED + MOVEFILE_WRITE_THROUGH
    }
}
