using System;

namespace System.IO
{
    /// <summary>
    /// Progress handler of FileEx.Copy/Move; it may set args.CopyFileAction to cancel.
    /// </summary>
    public delegate void CopyFileEventHandler(object sender, CopyFileEventArgs args);

    /// <summary>
    /// Progress handler of the zip stream copies; it may set args.CopyFileAction to cancel.
    /// </summary>
    public delegate void CopyStreamEventHandler(object sender, CopyStreamEventArgs args);
}
