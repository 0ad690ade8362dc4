// In namespace System.IO beside ConnectLink's FileEx, its caller.
namespace System.IO
{
    /// <summary>
    /// Win32 error codes returned by Marshal.GetLastWin32Error.
    /// </summary>
    public static class Win32Error
    {
        public const int ERROR_REQUEST_ABORTED = 1235;
    }
}
