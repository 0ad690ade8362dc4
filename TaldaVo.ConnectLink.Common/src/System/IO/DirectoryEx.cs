using System.Windows;
using System.Windows.Interop;

namespace System.IO
{
  using Runtime.InteropServices;

  using System.Security.AccessControl;
  using System.Security.Principal;

  using TaldaVo.Common;
  using System.Reflection;

  /// <summary>
  /// Custom Directory Functions
  /// </summary>
  public static class DirectoryEx
  {
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

    [DllImport("shell32.dll", EntryPoint = "SHFileOperation", CharSet = CharSet.Unicode)]
    private static extern int SHFileOperation64(ref SHFILEOPSTRUCT64 lpFileOp);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable,
      out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);
    /// <summary>
    /// SetDirectorySecurityAsPublic Changes Required for Security Settings in Client Instller Folder
    /// </summary>
    /// <param name="path"></param>
    public static void SetDirectorySecurityAsPublic(string path)
    {
      // Any failure to change the access rules is logged and swallowed; callers cannot tell
      // whether the folder was made public.
      try
      {
        DirectorySecurity directorySecurity = Directory.GetAccessControl(path);

        // Identity: Users
        FileSystemAccessRule directoryRule = new FileSystemAccessRule(new SecurityIdentifier("S-1-5-32-545"),
                                                                                              FileSystemRights.FullControl,
                                                                                              InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                                              PropagationFlags.None,
                                                                                              AccessControlType.Allow);

        directorySecurity.AddAccessRule(directoryRule);

        Directory.SetAccessControl(path, directorySecurity);
      }
      catch (Exception uae)
      {
        // Swallow.

        const string WARNING = "You do not have access rights to perform this function.";

        ClassLogger logger = new ClassLogger(LoggingLibrary.ConnectLink, "DirectoryEx"); // Init the logger.

        logger.CreateLogEntry(uae, MethodBase.GetCurrentMethod().Name, string.Format("An exception was caught : {0}", uae.ToString()), WARNING);
        logger.CreateLogEntry(ErrorSeverity.Warning, MethodBase.GetCurrentMethod().Name, string.Format("User {0} ({1}) unsuccessfully tried to set access rights to folder {2}.",Environment.UserName, Environment.UserDomainName, path), WARNING);

        UserFileAccessRights error = new UserFileAccessRights(path);

        logger.CreateLogEntry(ErrorSeverity.None, MethodBase.GetCurrentMethod().Name, string.Format("Users access to {0} - {1}", path, error), "");

        // Throws if the path has no directory separator, and this throw is not caught here, so the
        // caller sees it instead of the swallowed original error.
        string parent = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));

        UserFileAccessRights error2 = new UserFileAccessRights(parent);

        logger.CreateLogEntry(ErrorSeverity.None, MethodBase.GetCurrentMethod().Name, string.Format("Users access to {0} - {1}", parent, error2), "");


      }


    }

    /// <summary>
    /// Create the specified new directory.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static DirectoryInfo CreateDirectory(string path)
    {

      // Directory.CreateDirectory returns the existing directory without error if it is already
      // there, and creates any missing parent folders.
      DirectoryInfo dirInfo = Directory.CreateDirectory(path); // Create a new directory even if it exists.

      return dirInfo;
    }

    /// <summary>
    /// CreatePublicDirectory
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static DirectoryInfo CreatePublicDirectory(string path)
    {

      DirectoryInfo dirInfo = Directory.CreateDirectory(path); // Create a new directory even if it exists.

      // Access rules are added on every call, even when the folder already existed.
      SetDirectorySecurityAsPublic(path); // Give User Full Rights

      return dirInfo;

    }
    /// <summary>
    /// Copied and Modified from http://support.microsoft.com/kb/816474
    /// </summary>
    /// <param name="path">Path to directory</param>
    /// <param name="recurse">Force deletion on all contents</param>
    /// <param name="ignoreReadonly">Remove readonly files</param>
    public static void Delete(string path, bool recurse, bool ignoreReadonly)
    {
      #region Validation

      if (string.IsNullOrEmpty(path))
      {
        throw new ArgumentNullException("path");
      }

      var directory = new DirectoryInfo(path);

      if (!directory.Exists)
      {
        throw new DirectoryNotFoundException(path + " does not exist");
      }

      // DriveInfo.Name ends in a backslash, as in "C:\", which matches FullName for a root
      // directory, so this blocks deleting a drive root.
      var upperPath = directory.FullName.ToUpperInvariant();

      // Prevent root drive from being deleted
      DriveInfo[] driveInfo = DriveInfo.GetDrives();
      foreach (var drive in driveInfo)
      {
        if (upperPath == drive.Name.ToUpper())
        {
          throw new Exception("Unable to proceed with delete. Trying to delete root folder");
        }
      }

      var fileIoPermission = new Security.Permissions.FileIOPermission(
        Security.Permissions.FileIOPermissionAccess.AllAccess,
        directory.FullName);
      // Demand throws a SecurityException if the calling code lacks full access to the folder,
      // before any attribute is changed or anything is deleted.
      fileIoPermission.Demand();

      // Check if we need to set all files to non-readonly
      if (ignoreReadonly)
      {
        // Directory.Delete fails on read-only files, so attributes are cleared over the whole tree
        // first; this runs even when recurse is false.
        RemoveDirectoryReadOnly(directory);
      }
      #endregion

      Directory.Delete(path, recurse);
    }

    public static void RemoveDirectoryReadOnly(DirectoryInfo directory)
    {
      // Clears only the ReadOnly bit and keeps every other attribute on each file.
      foreach (var file in directory.GetFiles("*.*"))
      {
        file.Attributes &= ~FileAttributes.ReadOnly;
      }

      foreach (var subDirectory in directory.GetDirectories())
      {
        RemoveDirectoryReadOnly(subDirectory);
      }
    }

    /// <summary>
    /// Move a directory to a new location.
    /// </summary>
    /// <param name="path">The existing directory to move</param>
    /// <param name="newPath">The new directory location</param>
    public static void Rename(string path, string newPath)
    {
      #region Validation
      if (string.IsNullOrEmpty(path))
      {
        throw new ArgumentNullException("path");
      }

      if (string.IsNullOrEmpty(newPath))
      {
        throw new ArgumentNullException("newPath");
      }

      var directory = new DirectoryInfo(path);

      if (!directory.Exists)
      {
        throw new DirectoryNotFoundException(path + " source path does not exist. Cannot rename.");
      }

      var newDirectory = new DirectoryInfo(newPath);

      // Directory.Move also fails on an existing target; checking here gives a clearer message.
      if (newDirectory.Exists)
      {
        throw new Exception("Destination Directory already exists. Cannot rename");
      }

      var fileIoPermissionSource = new Security.Permissions.FileIOPermission(
        Security.Permissions.FileIOPermissionAccess.AllAccess,
        directory.FullName);
      fileIoPermissionSource.Demand();

      var fileIoPermissionTarget = new Security.Permissions.FileIOPermission(
       Security.Permissions.FileIOPermissionAccess.AllAccess,
       newDirectory.FullName);
      fileIoPermissionTarget.Demand();

      #endregion

      // Directory.Move works only within one volume; moving to another drive throws IOException.
      Directory.Move(directory.FullName, newDirectory.FullName);
    }

    /// <summary>
    /// Copies the directory and all sub directories and files to the specified location.
    /// </summary>
    /// <remarks>
    /// Original comment from: http://msdn.microsoft.com/en-us/library/system.io.fileinfo.copyto.aspx
    /// </remarks>
    /// <param name="source"></param>
    /// <param name="target"></param>
    public static void Copy(DirectoryInfo source, DirectoryInfo target)
    {
      // The target is created when it is missing, and existing files with the same name are
      // overwritten because CopyTo is passed true.
      if (!Directory.Exists(target.FullName))
      {
        Directory.CreateDirectory(target.FullName);
      }

      // if there are any files in the directory to copy, copy them
      foreach (var fi in source.GetFiles())
      {
        fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
      }

      // Copy each subdirectory using recursion.
      foreach (var diSourceSubDir in source.GetDirectories())
      {
        // CreateSubdirectory does nothing if the subfolder already exists, so copying into an
        // existing tree merges the two.
        var nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
        Copy(diSourceSubDir, nextTargetSubDir);
      }
    }


    /// <summary>
    /// The user's options will determine whether to display the recycle prompt.
    /// To send the specified files to the recycle bin
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="directory"></param>
    /// <param name="showShellUI">Bool to indicate whether to show shell UI.  
    ///  If this is false we have removed confirmations and error messages.
    ///  If you set this to true we will leave allow care of that to the shell UI.</param>
    /// <returns>False if the operation was aborted, otherwise true</returns>
    public static bool SendToRecycler(Window owner, string directory, bool showShellUI)
    {
      // Call system function.
      directory = Path.GetFullPath(directory);

      if (!Directory.Exists(directory))
      {
        throw new DirectoryNotFoundException(directory);
      }

      // Get a handle
      var interop = new WindowInteropHelper(owner);
      // An owner window that has not been shown yet has no handle, so it is rejected rather than
      // passing a zero hwnd to the shell.
      if (interop.Handle == System.IntPtr.Zero)
      {
        throw new ArgumentNullException("owner");
      }

      // Create the file move operation data structure. 
      var objFOData = new SHFILEOPSTRUCT { hwnd = interop.Handle, wFunc = FO_FUNC.FO_DELETE };

      // Determine whether to show UI stuff... This does the trick and works on Vista and below
      if (!showShellUI)
      {
        // FOF_ALLOWUNDO is what sends the folder to the recycle bin instead of deleting it
        // outright; FOF_WANTNUKEWARNING still warns when recycling is not possible even though
        // other confirmations are suppressed.
        objFOData.fFlags = FO_FLAG.FOF_NOCONFIRMATION | FO_FLAG.FOF_ALLOWUNDO | FO_FLAG.FOF_NOERRORUI | FO_FLAG.FOF_WANTNUKEWARNING;
      }
      else
      {
        objFOData.fFlags = FO_FLAG.FOF_ALLOWUNDO; // Show prompt, windows handles this correctly
      }

      // The shell reads pFrom as a list ending in an empty entry, so it needs two terminating
      // nulls; StringToHGlobalUni adds one and the explicit "\0" supplies the second.
      objFOData.pFrom = Marshal.StringToHGlobalUni(directory + "\0");
      objFOData.pTo = IntPtr.Zero;

      // Do the deed
      int result;
      if (IntPtr.Size == 8)
      {
        var objFOData64 = new SHFILEOPSTRUCT64 { hwnd = objFOData.hwnd, wFunc = objFOData.wFunc, pFrom = objFOData.pFrom, pTo = objFOData.pTo, fFlags = objFOData.fFlags };
        result = SHFileOperation64(ref objFOData64);
        objFOData.fAnyOperationsAborted = objFOData64.fAnyOperationsAborted;
      }
      else
      {
        result = SHFileOperation(ref objFOData);
      }

      // Free the allocated memory.
      Marshal.FreeHGlobal(objFOData.pFrom);

      // Check for success.
      if (result != 0 && objFOData.fAnyOperationsAborted == 0)
      {
        // A non-zero result is a shell error code, not a user cancel, so it is raised; on this
        // path pFrom has already been freed above.
        throw new Exception("Operation Failed: " + result);
      }

      // Result will be non-zero if the user aborted the operation.
      if (objFOData.fAnyOperationsAborted != 0)
      {
        return false;
      }

      return true;
    }



    [Flags]
    public enum FO_FLAG : ushort
    {
      /// <summary>
      /// Values match the shell's FOF_ constants and are combined as bits in fFlags.
      /// </summary>
      FOF_MULTIDESTFILES = 0x0001,
      FOF_CONFIRMMOUSE = 0x0002,
      FOF_SILENT = 0x0004,  // don't create progress/report
      FOF_RENAMEONCOLLISION = 0x0008,
      FOF_NOCONFIRMATION = 0x0010,  // Don't prompt the user.
      FOF_WANTMAPPINGHANDLE = 0x0020,  // Fill in SHFILEOPSTRUCT.hNameMappings
      FOF_ALLOWUNDO = 0x0040,  // Preserve undo information, if possible.
      FOF_FILESONLY = 0x0080,  // on *.*, do only files
      FOF_SIMPLEPROGRESS = 0x0100,  // means don't show names of files
      FOF_NOCONFIRMMKDIR = 0x0200,  // don't confirm making any needed dirs
      FOF_NOERRORUI = 0x0400,  // don't put up error UI
      FOF_NOCOPYSECURITYATTRIBS = 0x0800,  // dont copy NT file Security Attributes
      FOF_NORECURSION = 0x1000,  // don't recurse into directories.
      FOF_NO_CONNECTED_ELEMENTS = 0x2000,  // don't operate on connected file elements.
      FOF_WANTNUKEWARNING = 0x4000,  // during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
      FOF_NORECURSEREPARSE = 0x8000,  // treat reparse points as objects, not containers
    }

    /// <summary>
    /// Values match the shell's FO_ operation codes; only FO_DELETE is used here.
    /// </summary>
    public enum FO_FUNC : uint
    {
      FO_MOVE = 0x0001,
      FO_COPY = 0x0002,
      FO_DELETE = 0x0003,
      FO_RENAME = 0x0004,
    }

    /// <summary>
    /// Pack = 1 lays the fields out with no padding, so fFlags (2 bytes) is followed directly by
    /// fAnyOperationsAborted; the field order must stay as declared to match what SHFileOperation
    /// reads in a 32-bit process.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SHFILEOPSTRUCT
    {
      public IntPtr hwnd;
      [MarshalAs(UnmanagedType.U4)]
      public FO_FUNC wFunc;
      /// <summary>
      /// A pointer to one or more source file names.
      /// Important: This string must be double-null terminated
      /// </summary>
      public IntPtr pFrom;
      /// <summary>
      /// A pointer to the destination file or directory name. 
      /// Important: This string must be double-null terminated
      /// </summary>
      public IntPtr pTo;
      /// <summary>
      /// Flags that control the file operation.
      /// </summary>
      [MarshalAs(UnmanagedType.U2)]
      public FO_FLAG fFlags;
      public Int32 fAnyOperationsAborted;
      public IntPtr hNameMappings;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpszProgressTitle;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEOPSTRUCT64
    {
      public IntPtr hwnd;
      [MarshalAs(UnmanagedType.U4)]
      public FO_FUNC wFunc;
      public IntPtr pFrom;
      public IntPtr pTo;
      [MarshalAs(UnmanagedType.U2)]
      public FO_FLAG fFlags;
      public Int32 fAnyOperationsAborted;
      public IntPtr hNameMappings;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpszProgressTitle;
    }

    /// <summary>
    /// Gets the disk space.
    /// </summary>
    /// <param name="directoryInfo">The directory info.</param>
    /// <returns>The free bytes available, or 0 if it could not be determined.</returns>
    public static UInt64 GetDiskSpace(DirectoryInfo directoryInfo)
    {
      // FreeBytesAvailable is the space open to the calling user after quotas, which can be less
      // than TotalNumberOfFreeBytes.
      UInt64 FreeBytesAvailable;
      UInt64 TotalNumberOfBytes;
      UInt64 TotalNumberOfFreeBytes;

      bool success = GetDiskFreeSpaceEx(directoryInfo.FullName, out FreeBytesAvailable,
          out TotalNumberOfBytes, out TotalNumberOfFreeBytes);
      if (!success)
      {
        ClassLogger logger = new ClassLogger(LoggingLibrary.ConnectLink, "DirectoryEx"); // Init the logger.

        // GetLastWin32Error is valid here only because the import sets SetLastError = true.
        Exception ex = Marshal.GetExceptionForHR(Marshal.GetLastWin32Error());

        logger.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "An error occurred determining available disk space.  The exception was swallowed.", "An exception occurred.");
      }
      else
      {

        return FreeBytesAvailable;

      }

      // Returns 0 on failure, so callers cannot tell a full disk from a failed query.
      return 0;
    }
  }
}
