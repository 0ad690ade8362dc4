/*
 * Wraps Windows file operations: shell deletion into the Recycle Bin, delete and copy helpers that
 * report failure as false, and copy or move with progress reporting through kernel32. Send fills a
 * shell operation record and hands it to SHFileOperation, and MoveToRecycleBin calls Send with
 * flags that suppress every dialog. The Copy and Move overloads all end in their five-argument
 * forms. Those check the arguments, demand read and write permission, and wrap the caller's
 * handler in a CopyProgressHelper whose CallbackHandler becomes the native progress routine. A
 * failure ending in ERROR_REQUEST_ABORTED returns false, and any other failure throws IOException.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace System.IO
{
    public static class FileEx
    {
        /// <summary>
        /// The values are the shell's FOF_ flag bits, and the type is ushort because the fFlags
        /// field is 16 bits wide in the native record.
        /// </summary>
        [Flags]
        public enum FileOperationFlags : ushort
        {
            FOF_SILENT = 0x0004,
            FOF_NOCONFIRMATION = 0x0010,
            FOF_ALLOWUNDO = 0x0040,
            FOF_SIMPLEPROGRESS = 0x0100, //简单的提示
            FOF_NOERRORUI = 0x0400,
            FOF_WANTNUKEWARNING = 0x4000,//对文件是永久性删除时提示, 即shift+delete时提示
        }

        /// <summary>
        /// The values are the shell's FO_ operation codes. Only FO_DELETE is used in this class.
        /// </summary>
        public enum FileOperationType : uint
        {
            FO_MOVE = 0x0001,
            FO_COPY = 0x0002,
            FO_DELETE = 0x0003,
            FO_RENAME = 0x0004,
        }

        /// <summary>
        /// The field order must match the native record exactly. CharSet.Auto here and on
        /// SHFileOperation makes the string fields and the chosen entry point use the same
        /// encoding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;

            [MarshalAs(UnmanagedType.U4)]
            public FileOperationType wFunc;
            public string pFrom;
            public string pTo;
            public FileOperationFlags fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);
        public static bool Send(string path, FileOperationFlags flags)
        {
            try
            {
                SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();
                fileop.wFunc = FileOperationType.FO_DELETE;
                // pFrom is read as a list of paths that ends with an empty string, so it must end
                // in two nulls. The marshaller adds one more after these. Only this single path is
                // sent.
                fileop.pFrom = path + '\0'.ToString() +'\0'.ToString();
                // FOF_ALLOWUNDO is always added, so the item goes to the Recycle Bin where the
                // volume allows it, not to permanent deletion. The caller's flags can add
                // behaviour but cannot remove it.
                fileop.fFlags = FileOperationFlags.FOF_ALLOWUNDO | flags;
                // A nonzero result from the shell, like a managed exception, turns into false.
                return SHFileOperation(ref fileop) == 0;
            }
            catch(Exception)
            {
                return false;
            }
        }
        public static bool MoveToRecycleBin(string path)
        {
            // These flags stop the shell from showing confirmation, progress or error dialogs, so
            // failure is seen only as a false return.
            FileOperationFlags flags =  FileOperationFlags.FOF_SILENT | FileOperationFlags.FOF_NOCONFIRMATION | FileOperationFlags.FOF_NOERRORUI;
            return Send(path, flags);
        }
        /// <returns>true if the file was successfully deleted, false if the file couldn't be deleted or didn't exist</returns>
        public static bool TryDelete(string filename, bool ignoreReadonly)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(filename);
                // A missing file gives false, the same result as a failed delete, so callers
                // cannot tell the two cases apart.
                if (fileInfo.Exists == false)
                    return false;

                if (ignoreReadonly)
                {
                    // This clears only the read-only bit and keeps every other attribute. Without
                    // it, Delete throws on a read-only file and the method returns false.
                    fileInfo.Attributes &= ~FileAttributes.ReadOnly;
                }
                fileInfo.Delete();
                return true;
            }
            catch (Exception ex)
            {
                // Every exception, including an invalid path, is written to Trace and turned into
                // false. None of them reach the caller.
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return false;
            }
        }
        /// <returns>true if the file was successfully copied, false if the file couldn't be copied or didn't exist</returns>
        public static bool TryCopy(string filename, string destination, bool ignoreReadonly)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(filename);
                if (fileInfo.Exists == false)
                    return false;

                FileInfo destInfo = new FileInfo(destination);
                // Only the destination's read-only bit is cleared, because overwriting a read-only
                // target makes File.Copy throw. The source is only read, so its attributes do not
                // matter.
                if (ignoreReadonly && destInfo.Exists)
                {
                    destInfo.Attributes &= ~FileAttributes.ReadOnly;
                }
                // The overwrite argument is true, so an existing destination is always replaced.
                File.Copy(filename, destination, true);

                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return false;
            }
        }
        #region CopyFileEx/MoveFileWithProgress

        [return: MarshalAs(UnmanagedType.Bool)]
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity()]
        private static extern bool CopyFileEx(
            string srcFileName,
            string dstFileName,
            CopyProgressRoutine progressRoutine,
            IntPtr data,
            ref bool cancel,
            int copyFlags
        );
        /// <summary>
        /// SetLastError is true so Marshal.GetLastWin32Error can read the failure code in Move.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool MoveFileWithProgress(
            string lpExistingFileName,
			string lpNewFileName,
            CopyProgressRoutine lpProgressRoutine,
            IntPtr lpData,
            int dwFlags);

        /// <summary>
        /// The layout of this delegate must match the native progress routine signature. Windows
        /// calls it repeatedly during the operation and reads its return value.
        /// </summary>
        private delegate int CopyProgressRoutine(
            long totalFileSize,
            long TotalBytesTransferred,
            long streamSize,
            long streamBytesTransferred,
            int streamNumber,
            int callbackReason,
            IntPtr sourceFile,
            IntPtr destinationFile,
            IntPtr data
        );

        /// <summary>
        /// Holds the FileInfo pair and the tag for one operation, so every progress call can report
        /// them without the native side passing them through its data pointer, which is given as
        /// IntPtr.Zero.
        /// </summary>
        private class CopyProgressHelper
        {
            private readonly FileInfo mSource;
            private readonly FileInfo mDestination;
            private readonly CopyFileEventHandler mCallback;
            private readonly object mTag;

            public CopyProgressHelper(FileInfo source,
                FileInfo destination, CopyFileEventHandler callback, object tag)
            {
                mSource = source;
                mDestination = destination;
                mCallback = callback;
                mTag = tag;
            }



            /// <summary>
            /// Only the total size and the bytes transferred reach the handler. The stream values,
            /// the callback reason and the native handles are not used.
            /// </summary>
            public int CallbackHandler(
                long total,
                long transferred,
                long streamSize,
                long streamTransferred,
                int streamNumber,
                int callbackReason,
                IntPtr srcFile,
                IntPtr dstFile,
                IntPtr data)
            {
                CopyFileEventArgs args = new CopyFileEventArgs(
                    mSource, mDestination, mTag, total, transferred);
                // The handler runs on the thread inside the native copy or move, so the operation
                // waits until it returns.
                mCallback.Invoke(this, args);
                // The action the handler leaves in args becomes the routine's return value, which
                // Windows uses to continue, cancel or stop the operation. If the handler does not
                // change it, whatever default CopyFileEventArgs sets decides the result.
                return (int)args.CopyFileAction;
            }
        }
        #endregion
        #region Moving

        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns>移动成功返回true, 被取消返回false.</returns>
        public static bool Move(string source, string destination, MoveFileOptions options, CopyFileEventHandler callback)
        {
            return FileEx.Move(source, destination, options, callback, null);
        }
        public static bool Move(string src, string dst, MoveFileOptions options, CopyFileEventHandler callback, object tag)
        {
            // Null or empty paths are rejected before any FileInfo is built. Other invalid paths
            // surface as exceptions from the FileInfo constructor.
            if (String.IsNullOrEmpty(src) || String.IsNullOrEmpty(dst))
                throw new ArgumentException("Invalid src/dst for copy oepration");

            FileInfo sourceInfo = new FileInfo(src);
            FileInfo destinationInfo = new FileInfo(dst);

            if (!sourceInfo.Exists)
                throw new FileNotFoundException(sourceInfo.FullName + " not found.", sourceInfo.FullName);

            // Permission is demanded on the full paths so that relative paths are checked where
            // they actually resolve.
            new FileIOPermission(FileIOPermissionAccess.Read, sourceInfo.FullName).Demand();
            new FileIOPermission(FileIOPermissionAccess.Write, destinationInfo.FullName).Demand();

            CopyProgressRoutine routine = null;
            // With no callback, a null routine is passed and the native call reports no progress.
            if (callback != null)
            {
                routine = new CopyProgressRoutine(
                    new CopyProgressHelper(
                    sourceInfo, destinationInfo, callback, tag).CallbackHandler);
            }

            // The options value is passed unchanged as the native move flags.
            if (!MoveFileWithProgress(
                sourceInfo.FullName, destinationInfo.FullName, routine, IntPtr.Zero, (int)options))
            {
                int errno = Marshal.GetLastWin32Error();
                // A cancellation through the callback returns false instead of throwing. Example:
                // if the handler asks to cancel halfway, the move fails with this code and Move
                // returns false.
                if (errno == Win32Error.ERROR_REQUEST_ABORTED)
                {
                    return false;
                }

                Win32Exception inner = new Win32Exception(errno);
                // The message joins the system text for the error code with both full paths, and
                // the Win32Exception is kept as the inner exception.
                string errMsg = inner.Message + ": "
                    + sourceInfo.FullName + " -> "
                    + destinationInfo.FullName;
                throw new IOException(errMsg, inner);
            }
            return true;
        }
        #endregion
        #region Copying
        /// <summary>
        /// 复制文件（已存在则覆盖）
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns>复制成功返回true, 被取消返回false.</returns>
        public static bool Copy(string source, string destination)
        {
            // CopyFileOptions.None leaves FailIfDestinationExists unset, so an existing
            // destination is overwritten.
            return FileEx.Copy(source, destination, CopyFileOptions.None);
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns>复制成功返回true, 被取消返回false.</returns>
        public static bool Copy(string source, string destination, CopyFileOptions options)
        {
            return FileEx.Copy(source, destination, options, null);
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns>复制成功返回true, 被取消返回false.</returns>
        public static bool Copy(string source, string destination, CopyFileOptions options, CopyFileEventHandler callback)
        {
            return FileEx.Copy(source, destination, options, callback, null);
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns>复制成功返回true, 被取消返回false.</returns>
        public static bool Copy(string src, string dst,
            CopyFileOptions options, CopyFileEventHandler callback, object tag)
        {
            if (String.IsNullOrEmpty(src) || String.IsNullOrEmpty(dst))
                throw new ArgumentException("Invalid src/dst for copy oepration");

            // Only these four option bits are accepted; any other bit set in options is rejected
            // before any file is touched.
            if ((options & ~(CopyFileOptions.FailIfDestinationExists | CopyFileOptions.Restartable | CopyFileOptions.AllowDecryptedDestination | CopyFileOptions.NoBuffering)) != 0)
                throw new ArgumentOutOfRangeException("options");

            FileInfo sourceInfo = new FileInfo(src);
            FileInfo destinationInfo = new FileInfo(dst);

            if (!sourceInfo.Exists)
                throw new FileNotFoundException(sourceInfo.FullName + " not found.", sourceInfo.FullName);

            new FileIOPermission(FileIOPermissionAccess.Read, sourceInfo.FullName).Demand();
            new FileIOPermission(FileIOPermissionAccess.Write, destinationInfo.FullName).Demand();

            CopyProgressRoutine routine = null;
            if (callback != null)
            {
                routine = new CopyProgressRoutine(
                    new CopyProgressHelper(
                    sourceInfo, destinationInfo, callback, tag).CallbackHandler);
            }

            // The cancel flag starts false, and nothing here sets it during the call. Cancellation
            // therefore comes only from the progress routine's return value.
            bool cancelled = false;
            if (!CopyFileEx(
                sourceInfo.FullName, destinationInfo.FullName,
                routine, IntPtr.Zero, ref cancelled, (int)options))
            {
                int errno = Marshal.GetLastWin32Error();
                // Handled like Move. A copy cancelled from the callback returns false, and every
                // other failure throws IOException with both paths.
                if (errno == Win32Error.ERROR_REQUEST_ABORTED)
                {
                    return false;
                }

                Win32Exception inner = new Win32Exception(errno);
                string errMsg = inner.Message + ": "
                    + sourceInfo.FullName + " -> "
                    + destinationInfo.FullName;
                throw new System.IO.IOException(errMsg, inner);
            }
            return true;
        }
        #endregion
    }

}
