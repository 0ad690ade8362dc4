using System;
using System.Drawing;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace TaldaVo.ConnectLink.ImageEditor
{
    /// <summary>
    /// Factory Methods used to create cursor specifically for this System.
    /// </summary>
    /// <remarks>
    /// This class only contains methods that allow your application to create a cursor, 
    /// but you'll find that cursors created with this class act much like other cursor objects.
    /// </remarks>
    public class CursorEx : SafeHandle
    {
        /// <summary>
        /// True only when this object created the icon handle itself and must release it with
        /// DestroyIcon.
        /// </summary>
        private bool mShouldDestroyIcon;
        private Icon? mIcon;

        /// <summary>
        /// This function destroys a cursor created by CreateIconIndirect
        /// </summary>
        /// <param name="hIcon">Handle to the icon to be destroyed. The icon must not be in use. </param>
        /// <returns>If the function succeeds, the return value is nonzero.<p></p>
        /// If the function fails, the return value is zero.</returns>
        [DllImport("user32")] static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("User32.dll")]
        static extern IntPtr LoadCursorFromFile(String str);

        /// <summary>
        /// Used to create a cursor from a cursor icon located in the Resources of the current project.  Usage: 
        /// CursorEx.CreateCursorFromResourceIcon(new Uri("pack://application:,,,/ConnectLink ImageEditor;component/images/shovel.ico"))
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        static public System.Windows.Input.Cursor CreateCursorFromResourceIcon(Uri uri)
        {
            // The Icon keeps the handle alive, and that handle is not destroyed on release.
            var ex = new CursorEx(new Icon(Application.GetResourceStream(uri).Stream));
            return ex.CreateCursor();
        }

        /// <summary>
        /// Used to create a cursor from a png image.
        /// </summary>
        /// <param name="cursorBitmap"></param>
        /// <returns></returns>
        public static System.Windows.Input.Cursor CreateCursor(Bitmap cursorBitmap)
        {
            var ex = new CursorEx(cursorBitmap);
            return ex.CreateCursor();
        }

        /// <summary>
        /// Used to create a custom cursor from a standard .cur cursor file on disk.
        /// </summary>
        /// <param name="cursorFilename"></param>
        /// <returns></returns>
        public static System.Windows.Input.Cursor CreateCursor(string cursorFilename)
        {
            var ex = new CursorEx(cursorFilename);
            return ex.CreateCursor();
        }

        /// <summary>
        /// Creation of a cursor from a bitmap.
        /// </summary>
        /// <param name="cursorBitmap">A bitmap, preferably 32x32, that you want to use as a cursor.</param>
        protected CursorEx(Bitmap cursorBitmap)
            : base(new IntPtr(-1), true)
        {
            // GetHicon creates a new native icon that the Bitmap does not own, so this object has
            // to destroy it.
            handle = cursorBitmap.GetHicon();
            mShouldDestroyIcon = true;
        }

        /// <summary>
        /// Creation of a cursor from an icon.
        /// </summary>
        /// <param name="cursorIcon">An icon that you want to use as a cursor.</param>
        protected CursorEx(Icon cursorIcon)
            : base(new IntPtr(-1), true)
        {
            mIcon = cursorIcon;
            // The handle belongs to the Icon object, so ReleaseHandle drops the reference instead
            // of destroying the handle.
            handle = mIcon.Handle;
            mShouldDestroyIcon = false;
        }

        /// <summary>
        /// Creation of a cursor from a standard .cur file.
        /// </summary>
        /// <param name="cursorIconFile">A standard .cur file containing a cursor.</param>
        protected CursorEx(String cursorIconFile)
            : base(new IntPtr(-1), true)
        {
            mIcon = null;
            handle = LoadCursorFromFile(cursorIconFile);
            mShouldDestroyIcon = false;
            // LoadCursorFromFile returns zero on failure; the handle is reset to -1 so that
            // IsInvalid reports true and ReleaseHandle does not act on it.
            if (handle == IntPtr.Zero)
            {
                handle = new IntPtr(-1);
                throw new Exception("Unable to load cursor: " + cursorIconFile);
            }
        }

        /// <summary>
        /// Indicates whether the handle is invalid.
        /// </summary>
        /// <value></value>
        /// <returns>true if the handle is set to -1; otherwise, false.
        /// </returns>
        public override bool IsInvalid
        {
            // The sentinel is -1 and not zero, because every constructor seeds the base handle
            // with -1.
            get { return handle == (IntPtr)(-1); }
        }

        /// <summary>
        /// Method that actually cleans up the object.
        /// </summary>
        /// <returns>If the function succeeds, the return value is true.</returns>
        protected override bool ReleaseHandle()
        {
            // Each path sets the handle back to -1 so that a second release finds the object
            // invalid.
            if (mShouldDestroyIcon)
            {
                var rc = DestroyIcon(handle);
                handle = new IntPtr(-1);
                return rc;
            }
            else
            {
                mIcon = null;
                handle = new IntPtr(-1);
                return true;
            }
        }

        /// <summary>
        /// Create a .NET cursor from a cursor handle.
        /// </summary>
        /// <returns>If the function succeeds, a cursor that you can use for WPF objects.</returns>
        protected System.Windows.Input.Cursor CreateCursor()
        {
            // The WPF cursor wraps this SafeHandle, so the native handle lives as long as the
            // cursor keeps a reference to it.
            return CursorInteropHelper.Create(this);
        }
    }
}
