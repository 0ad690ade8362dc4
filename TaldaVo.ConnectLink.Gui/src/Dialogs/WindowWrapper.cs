using System;
using System.Windows.Interop;
using System.Windows.Forms;

namespace TaldaVo.ConnectLink.Gui.Dialogs
{
    /// <summary>
    /// This class is used to handle interop scenarios
    /// Normally, we do not pass data between Forms and WPF Windows.data. However, we must pass this
    /// form window handle (hWnd) in order to package this WPF window as a modal dialog window from a
    /// Windows.Forms.Form host. This is only required in "mixed" mode where: 
    /// 1) A Forms.Form (or UserControl) is the host and loads a WPF child window, OR
    /// 2) A WPF parent window is the host, loads this dialog WPF child window, but does not want or cannot
    /// pass a WPF owner property.
    /// DO NOT USE THIS CLASS AS A PATTERN FOR OTHER DATA
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        #region Private Fields
        /// <summary>
        /// handle to the hosting window - must be IWin32Window derived
        /// DO NOT USE THIS CLASS AS A PATTERN FOR OTHER DATA
        /// </summary>
        private IntPtr _hwnd;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowWrapper"/> class.
        /// Create window wrapper from handle to window
        /// </summary>
        /// <param name="handle">Window handle</param>
        public WindowWrapper(IntPtr handle)
        {
            // The handle is stored exactly as passed. IntPtr.Zero or a handle to a window that has
            // since closed is not rejected here.
            this._hwnd = handle;
        }
        #endregion

        #region IWin32Window Members
        /// <summary>
        /// Gets the native window handle of this window
        /// </summary>
        public IntPtr Handle
        {
            // This returns the constructor's handle unchanged, so a WPF or native window can be
            // passed as the owner wherever Windows Forms expects an IWin32Window.
            get { return _hwnd; }
        }
        #endregion
    }
}
