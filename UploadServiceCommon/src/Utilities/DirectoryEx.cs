using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace UploadServiceCommon.Utilities
{
    public static class DirectoryEx
    {
        [Flags]
        public enum FO_FLAG : ushort
        {
            FOF_MULTIDESTFILES = 0x1,
            FOF_CONFIRMMOUSE = 0x2,
            FOF_SILENT = 0x4,  // don't create progress/report
            FOF_RENAMEONCOLLISION = 0x8,
            FOF_NOCONFIRMATION = 0x10,  // Don't prompt the user.
            FOF_WANTMAPPINGHANDLE = 0x20,  // Fill in SHFILEOPSTRUCT.hNameMappings
            FOF_ALLOWUNDO = 0x40,
            /// Flag to indicate that the file names are wild cards (only valid with FO_MOVE, FO_COPY and FO_DELETE)
            FOF_FILESONLY = 0x80,
            FOF_SIMPLEPROGRESS = 0x100,
            FOF_NOCONFIRMMKDIR = 0x0200,
            FOF_NOERRORUI = 0x400,
            FOF_NOCOPYSECURITYATTRIBS = 0x800,
            FOF_NORECURSION = 0x1000,
            FOF_NO_CONNECTED_ELEMENTS = 0x2000,
            FOF_WANTNUKEWARNING = 0x4000,
            FOF_NORECURSEREPARSE = 0x8000,    // Prevent recursion into reparse points
        }

        //FO_MOVE/COPY/DELETE/RENAME [uFunc]
        public enum FO_FUNC : uint
        {
            FO_MOVE = 0x0001,
            FO_COPY = 0x0002,
            FO_DELETE = 0x0003,
            FO_RENAME = 0x0004,
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd; //window handle
            [MarshalAs(UnmanagedType.U4)]
            public FO_FUNC wFunc;
            public IntPtr pFrom; //source file names separated by 0\
            public IntPtr pTo; //destination file
            [MarshalAs(UnmanagedType.U2)]
            public FO_FLAG fFlags; //WORD
            public int fAnyOperationsAborted; //BOOL (int) 
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String lpszProgressTitle; //only used if FOF_SIMPLEPROGRESS
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        // Layout used by 64-bit processes, where the native structure is naturally aligned.
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private struct SHFILEOPSTRUCT64
        {
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.U4)]
            public FO_FUNC wFunc;
            public IntPtr pFrom;
            public IntPtr pTo;
            [MarshalAs(UnmanagedType.U2)]
            public FO_FLAG fFlags;
            public int fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHFileOperation")]
        private static extern int SHFileOperation64(ref SHFILEOPSTRUCT64 lpFileOp);

        private static int SHFileOperationForProcess(ref SHFILEOPSTRUCT op)
        {
            if (IntPtr.Size != 8)
                return SHFileOperation(ref op);
            var op64 = new SHFILEOPSTRUCT64();
            op64.hwnd = op.hwnd;
            op64.wFunc = op.wFunc;
            op64.pFrom = op.pFrom;
            op64.pTo = op.pTo;
            op64.fFlags = op.fFlags;
            op64.hNameMappings = op.hNameMappings;
            op64.lpszProgressTitle = op.lpszProgressTitle;
            int ret = SHFileOperation64(ref op64);
            op.fAnyOperationsAborted = op64.fAnyOperationsAborted;
            op.hNameMappings = op64.hNameMappings;
            return ret;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
        out ulong lpFreeBytesAvailable,
        out ulong lpTotalNumberOfBytes,
        out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Grants the built-in Users group full control, inherited by files and subfolders but not
        /// applied to the folder itself. Failures are only traced, never thrown; the trace line is
        /// written even on success, with an empty error.
        /// </summary>
        public static void SetDirectorySecurityAsPublic(string path)
        {
            string error = "";
            try
            {
                DirectorySecurity directorySecurity = Directory.GetAccessControl(path);
                FileSystemAccessRule accessRule
                    = new FileSystemAccessRule(
                            new System.Security.Principal.SecurityIdentifier("S-1-5-32-545") /*null, users - called Users on XP, unavailable on OSX*/,
                            FileSystemRights.FullControl,
                            InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                            PropagationFlags.InheritOnly,
                            AccessControlType.Allow
                            );

                directorySecurity.AddAccessRule(accessRule);
                Directory.SetAccessControl(path, directorySecurity);
            }
            catch (InvalidOperationException) { error = "InvalidOperationException"; }
            catch (AccessViolationException) { error = "AccessViolationException"; }
            catch (Exception) { error = "Exception"; }

            Trace.WriteLine("SetDirectorySecurityAsPublic: " + error);
        }

        public static DirectoryInfo CreateDirectory(string path)
        {
            return (Directory.CreateDirectory(path));
        }

        public static DirectoryInfo CreatePublicDirectory(string path)
        {
            DirectoryInfo directoryInfo = Directory.CreateDirectory(path);
            SetDirectorySecurityAsPublic(path);

            return (directoryInfo);
        }


        /// <summary>
        /// Refuses empty paths, missing folders and drive roots before deleting.
        /// </summary>
        public static void Delete(string path, bool recurse, bool ignoreReadonly)
        {
			if ( String.IsNullOrEmpty(path) )
				throw new ArgumentNullException("path is null");

            //get directory, will throw exceptions
            DirectoryInfo directoryToDeleteInfo = new DirectoryInfo(path);
            if (!directoryToDeleteInfo.Exists)
                throw new DirectoryNotFoundException(path + " does not exist");

            //Make sure we are not trying to delete root directory i.e D:\ , C:\ , E:\ , etc
            string pathFullNamePathToUpper = directoryToDeleteInfo.FullName.ToUpperInvariant();
            // Compares the full path with each drive name, e.g. "C:\" against "C:\", so a root
            // given as "c:" normalised to "C:\" is also caught.
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                if (pathFullNamePathToUpper == driveInfo.Name.ToUpper())
                {
                    throw new Exception("Unable to proceed with delete. Trying to delete root folder");
                }
            }

            //make sure have permissions
            (new FileIOPermission(FileIOPermissionAccess.AllAccess, directoryToDeleteInfo.FullName)).Demand();

            //Read only?
            if (ignoreReadonly)
                RemoveDirectoryReadOnly(directoryToDeleteInfo);

            //Delete
            Directory.Delete(path, recurse);
        }

        public static void RemoveDirectoryReadOnly(DirectoryInfo directory)
        {
            // Remove from all files currently residing in this directory
            foreach (FileInfo fileInfo in directory.GetFiles("*.*"))
            {
                fileInfo.Attributes = fileInfo.Attributes & ~FileAttributes.ReadOnly;
            }

            // Now remove from all subdirectories
            foreach (DirectoryInfo subDir in directory.GetDirectories())
            {
                DirectoryEx.RemoveDirectoryReadOnly(subDir);
            }
        }

        /// <summary>
        /// Fails if the destination already exists rather than merging or overwriting.
        /// </summary>
        public static void Rename(string path, string newPath)
        {
			if ( String.IsNullOrEmpty(path) )
				throw new ArgumentNullException("path is null");
			if (String.IsNullOrEmpty(newPath))
				throw new ArgumentNullException("newPath is null");

			//get directory, will throw exceptions
			DirectoryInfo directoryToRenameInfo = new DirectoryInfo(path);
			if (!directoryToRenameInfo.Exists)
                throw new DirectoryNotFoundException(path + " source path does not exist. Cannot rename.");

			DirectoryInfo directoryNewInfo = new DirectoryInfo(newPath);
			if (directoryNewInfo.Exists)
				throw new Exception("Destination Directory already exists. Cannot rename");

			//make sure have permissions
			(new FileIOPermission(FileIOPermissionAccess.AllAccess, directoryToRenameInfo.FullName)).Demand();
			(new FileIOPermission(FileIOPermissionAccess.AllAccess, directoryNewInfo.FullName)).Demand();

			//rename it
			Directory.Move(directoryToRenameInfo.FullName, directoryNewInfo.FullName);
        }

        
        /// <summary>
        /// This method sends a Directory to the Recycle bin.
        /// </summary>
        /// <param name="directory">The Directory to send to the bin</param>
        /// <returns>true if the operation was not aborted </returns>
        public static bool SendToRecycler(String directory)
        {
            // Get a fully qualified path
            directory = System.IO.Path.GetFullPath(directory);

            // Validate the directory exists
            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException(directory);
            }

            // FO_DELETE with FOF_ALLOWUNDO moves to the Recycle Bin instead of deleting; no
            // confirmation or error dialogs are shown, though a warning appears if the item would
            // be deleted permanently.
            var fileop = new SHFILEOPSTRUCT();
            fileop.hwnd = IntPtr.Zero; 
            fileop.wFunc = DirectoryEx.FO_FUNC.FO_DELETE;
            fileop.fFlags = FO_FLAG.FOF_NOCONFIRMATION | FO_FLAG.FOF_ALLOWUNDO | FO_FLAG.FOF_NOERRORUI | FO_FLAG.FOF_WANTNUKEWARNING;
            // pFrom must be a list ended by two nulls; the added "\0" plus the one
            // StringToHGlobalUni appends make that pair.
            fileop.pFrom = Marshal.StringToHGlobalUni(directory + "\0");
            fileop.pTo = IntPtr.Zero;

            int ret = SHFileOperationForProcess(ref fileop);
            // Freed before checking the result so the buffer is released even when this throws.
            Marshal.FreeHGlobal(fileop.pFrom);
            if (ret != 0)
            {
                throw new Exception("Operation Failed: " + ret.ToString());
            }

            // The user can cancel a prompt, which is reported here rather than as an error code.
            if (fileop.fAnyOperationsAborted != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns bytes free to the calling user, which may be less than the disk total under
        /// quotas; 0 if the call fails.
        /// </summary>
        public static ulong GetDiskSpace(DirectoryInfo directoryInfo)
        {
            ulong FreeBytesAvailable;
            ulong TotalNumberOfBytes;
            ulong TotalNumberOfFreeBytes;

            if (GetDiskFreeSpaceEx(directoryInfo.FullName, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes))
            {
                return FreeBytesAvailable;
            }
            return 0;
        }
    }
}
