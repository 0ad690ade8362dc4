using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Forms;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Wraps GetOpenFileName and GetSaveFileName with an Explorer-style hook. Owns two unmanaged
    /// buffers of 0x4000 bytes each; read SelectedPath before disposing.
    /// </summary>
    public class NativeCustomFileDialog : IDisposable
    {
        /// <summary>
        /// Counted in characters: 8192 UTF-16 characters exactly fill the 0x4000-byte buffers
        /// allocated in the constructor.
        /// </summary>
        private const int MAX_PATH = 8192;


        public const int ShellFolderViewId = 1121;
        public const int LeftSidePlacesViewId = 1184;
        public const int TopRightToolbarId = 1088;
        public const int NetworkButtonId = 41062;

        private const int PanelGapFactor = 3;

        #region DllImports
        internal struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        internal struct POINT
        {
            public int X;
            public int Y;
        }

        internal class OpenFileNameFlags
        {
            /// Causes the dialog box to use the open file permission value rather than the create file permission value.
            public const uint ReadOnly = 0x00000001;
            /// Causes the dialog box to generate a message box if the selected file already exists.
            public const uint OverWritePrompt = 0x00000002;
            /// Hides the read-only check box.
            public const uint HideReadOnly = 0x00000004;
            /// Restores the current directory to its original value if the user changed the directory while searching for files.
            public const uint NoChangeDir = 0x00000008;
            /// Causes the dialog box to display the Help button.
            public const uint ShowHelp = 0x00000010;
            /// Enables the hook function specified in the lpfnHook member.
            public const uint EnableHook = 0x00000020;
            /// Causes the information in the lpTemplateName member to be used in creating the dialog box
            public const uint EnableTemplate = 0x00000040;
            /// Causes the information in the hInstance member to be used in creating the dialog box
            public const uint EnableTemplateHandle = 0x00000080;
            /// Indicates that any file name specified by the user is valid and the error does not need to be checked
            public const uint NoValidate = 0x00000100;
            /// Enables the user to select multiple files in the file list of the dialog
            public const uint AllowMultiSelect = 0x00000200;
            /// Provides the user with an Open As Read Only option
            public const uint ExtensionDifferent = 0x00000400;
            /// The user can only type valid path and file names. Using this flag also causes the system to check for write protection and database paths.
            public const uint PathMustExist = 0x00000800;
            /// The user can only type names of existing files in the File Name entry field.
            public const uint FileMustExist = 0x00001000;
            /// Causes the dialog box to ask for permission to create a new empty file if an illegal file name is typed
            public const uint CreatePrompt = 0x00002000;
            /// Prevents sharing violation errors for cooperative sharing
            public const uint ShareAware = 0x00004000;
            /// Indicates that the checkbox "Read only" should not appear on the dialog box
            public const uint NoReadOnlyReturn = 0x00008000;
            /// Forces the dialog box to test that the file can be created without errors
            public const uint NoTestFileCreate = 0x00010000;
            /// Hides and disables the "Network..." button
            public const uint NoNetworkButton = 0x00020000;
            /// The lpstrFile buffer returns file names that conform to the 8.3 file naming convention.
            public const uint NoLongNames = 0x00040000;
            /// Enables the explorer style dialog box
            public const uint Explorer = 0x00080000;
            /// Prevents returning a shortcut file, returning the file shortcut points to instead.
            public const uint NoDereferenceLinks = 0x00100000;
            /// Use long filenames
            public const uint LongNames = 0x00200000;
            /// Broadcasts a CommDlgOKString message to all applications
            public const uint EnableIncludeNotify = 0x00400000;
            /// Allows any size enlargement of the dialog box by dragging its borders
            public const uint EnableSizing = 0x00800000;
            // Values defined by MS but not explained
            public const uint DontAddToRecent = 0x02000000;
            public const uint ForceShowHidden = 0x10000000;
        }

        // Extended flags to specify behavior of dialog
        internal class OpenFileNameFlagsEx
        {
            // Hide the left side collection of well known folders for Windows Vista style dialogs
            public const int NoPlacesBar = 0x00000001;
        }

        internal class WindowMessage
        {
            public const ushort InitDialog = 0x0110;
            public const ushort WM_COMMAND = 0x0111;

            public const ushort Size = 0x0005;
            public const ushort Notify = 0x004E;

            /// <summary>
            /// Packs two 16-bit words, masking the low word so it cannot spill into the high word.
            /// For example, MakeLong(0x1234, 5) is 0x00051234.
            /// </summary>
            public static uint MakeLong(uint LoWord, uint HiWord)
            {
                return (uint)((HiWord << 16) | (LoWord & 0xffff));
            }

            public static IntPtr MakeLParam(uint LoWord, uint HiWord)
            {
                return new IntPtr(((HiWord << 16) | (LoWord & 0xffff)));
            }

            // Extract high-order short from 32bit unsigned
            public static uint HIWORD(uint Number)
            {
                return (Number >> 16) & 0xffff;
            }

            // Extract low-order short from 32bit unsigned
            public static uint LOWORD(uint Number)
            {
                return Number & (0xffff);
            }
        }

        internal class CommonDlgNotification
        {
            /// <summary>
            /// Notification codes are negative ints, and only their low 16 bits are compared.
            /// CDN_INITDONE is -601, whose low word is 0xFDA7, which equals 0xffff - 600.
            /// </summary>
            private const ushort First = 0xffff - 600;
            //Comdlg32.h values for the dialog notifications.
            public const ushort InitDone = 0xffff - 600;
            public const ushort SelChange = 0xffff - 601;
            public const ushort FolderChange = 0xffff - 602;
            public const ushort ShareViolation = 0xffff - 603;
            public const ushort Help = 0xffff - 604;
            public const ushort FileOk = 0xffff - 605;
            public const ushort TypeChange = 0xffff - 606;
            public const ushort IncludeItem = 0xffff - 607;
        }

        // Notifications sent to dialog customization hooks
        internal class CommonDlgMessage
        {
            private const ushort User = 0x0400;
            /// <summary>
            /// WM_USER (0x0400) plus 100 is CDM_FIRST, so CDM_GETFILEPATH is 0x0465.
            /// </summary>
            private const ushort First = 0x0400 + 100;
            // Comdlg32.h values for Messages that can be sent to the dialog box.
            public const ushort CDM_GETSPEC = 0x0400 + 100 + 0;
            public const ushort CDM_GETFILEPATH = 0x0400 + 100 + 1;
            public const ushort CDM_GETFOLDERPATH = 0x0400 + 100 + 2;
            public const ushort CDM_GETFOLDERIDLIST = 0x0400 + 100 + 3;
            public const ushort CDM_SETCONTROLTEXT = 0x0400 + 100 + 4;
            public const ushort CDM_HIDECONTROL = 0x0400 + 100 + 5;
            public const ushort CDM_SETDEFEXT = 0x0400 + 100 + 6;
        }

        internal class ExStyle
        {
            public const int WsExNoParentNotify = 0x00000004;
            public const int WsExControlParent = 0x00010000;
        }

        public class FileDialogNativeMethods
        {
            [DllImport("User32.dll", EntryPoint = "GetDlgItem", CharSet = CharSet.Unicode)]
            internal static extern IntPtr GetDlgItem(IntPtr hWndDlg, Int32 Id);
            [DllImport("User32.dll", EntryPoint = "GetParent", CharSet = CharSet.Unicode)]
            internal static extern IntPtr GetParent(IntPtr hWnd);
            [DllImport("User32.dll", EntryPoint = "SetParent", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
            [DllImport("User32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
            internal static extern uint SendMessage(IntPtr hWnd, uint msg, uint wParam, StringBuilder buffer);
            [DllImport("User32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
            internal static extern uint SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);
            [DllImport("User32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Unicode)]
            internal static extern uint PostMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);
            [DllImport("user32.dll", EntryPoint = "GetWindowRect", CharSet = CharSet.Unicode)]
            internal static extern int GetWindowRect(IntPtr hWnd, ref RECT rc);
            [DllImport("user32.dll", EntryPoint = "GetClientRect", CharSet = CharSet.Unicode)]
            internal static extern int GetClientRect(IntPtr hWnd, ref RECT rc);
            [DllImport("user32.dll", EntryPoint = "ScreenToClient", CharSet = CharSet.Unicode)]
            internal static extern bool ScreenToClient(IntPtr hWnd, ref POINT pt);
            [DllImport("user32.dll", EntryPoint = "MoveWindow", CharSet = CharSet.Unicode)]
            internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int Width, int Height, bool repaint);
            // Constants
            internal const int GWLP_WNDPROC = -4;
            [DllImport("ComDlg32.dll", EntryPoint = "GetOpenFileName", CharSet = CharSet.Unicode)]
            internal static extern bool GetOpenFileName([In, Out] ref OpenFileName ofn);

            [DllImport("ComDlg32.dll", EntryPoint = "GetSaveFileName", CharSet = CharSet.Unicode)]
            internal static extern bool GetSaveFileName([In, Out] ref OpenFileName ofn);

            [DllImport("ComDlg32.dll", EntryPoint = "CommDlgExtendedError", CharSet = CharSet.Unicode)]
            internal static extern int CommDlgExtendedError();

            [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
            private static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

            //use for 64-bit code.
            [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
            private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

            [DllImport("user32.dll", EntryPoint = "CallWindowProc", CharSet = CharSet.Unicode)]
            internal static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
            [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle", CharSet = CharSet.Auto)]
            public static extern IntPtr GetModuleHandle(string lpModuleName);
            /// <summary>
            /// 32-bit user32 exports only SetWindowLong, and SetWindowLongPtr exists as an export
            /// only on 64-bit, hence the split on pointer size.
            /// </summary>
            public static IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
            {
                if (8 == IntPtr.Size)
                {
                    return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
                }
                else
                {
                    return new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
                }
            }
        }

        /// <summary>
        /// Signature shared by the dialog hook and the subclassed places bar procedure. The
        /// delegates behind these pointers must stay referenced for as long as native code may call
        /// them.
        /// </summary>
        internal delegate IntPtr OfnHookProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Explicit)]
        internal struct NMHDR
        {
            [FieldOffset(0)]
            public IntPtr hWndFrom;
            [FieldOffset(4)]
            public ushort idFrom;
            [FieldOffset(8)]
            public ushort code;
        }

        /// <summary>
        /// Explicit offsets mirror OFNOTIFY; only hdr.code is read from it.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct OfNotify
        {
            [FieldOffset(0)]
            public NMHDR hdr;
            [FieldOffset(12)]
            public IntPtr ipOfn;
            [FieldOffset(16)]                // Marshal the file name with the structure
            public IntPtr ipFile;
        }
        #endregion DllImports
        //
        // This is based on documentation from:
        //   http://support.microsoft.com/default.aspx?scid=kb;en-us;199057
        //
        // The structure passed to these dialogs to specify what to display and how to
        // behave.

        internal struct OpenFileName
        {
            /// <summary>
            /// Field order and sizes must match OPENFILENAMEW, which comdlg32 reads by position.
            /// lStructSize is taken from Marshal.SizeOf, so it includes the three trailing fields
            /// that FlagsEx depends on.
            /// </summary>
            public int lStructSize;

            public IntPtr hwndOwner;

            public IntPtr hInstance;

            public IntPtr lpstrFilter;

            public IntPtr lpstrCustomFilter;

            public int nMaxCustFilter;

            public int nFilterIndex;

            public IntPtr lpstrFile;

            public int nMaxFile;

            public IntPtr lpstrFileTitle;

            public int nMaxFileTitle;

            public IntPtr lpstrInitialDir;

            public IntPtr lpstrTitle;

            public uint Flags;

            public short nFileOffset;

            public short nFileExtension;

            public IntPtr lpstrDefExt;

            public int lCustData;

            /// <summary>
            /// Keeps the hook delegate referenced from _ofn, and so alive, for as long as this
            /// object lives.
            /// </summary>
            public OfnHookProc lpfnHook;

            public IntPtr lpTemplateName;

            public IntPtr pvReserved;

            public int dwReserved;

            public int FlagsEx;

        }

        public delegate void SelectionChangedHandler(string path);

        #region fields
        private OpenFileName _ofn;

        private IntPtr _fileNameBuffer;

        private IntPtr _fileTitleBuffer;

        private IntPtr mOwner = IntPtr.Zero;

        private IntPtr mOldToolBarProc = IntPtr.Zero;

        /// <summary>
        /// Held in a field so the collector cannot free the delegate whose pointer now sits in the
        /// places bar's window procedure.
        /// </summary>
        private OfnHookProc mNewToolbarProc;
        #endregion fields

        public event SelectionChangedHandler SelectionChanged;

        #region Constructors
        public NativeCustomFileDialog(IntPtr owner,
            string defaultExtension,
            string fileName,
            string filter)
        {
            mOwner = owner;
            // The buffers are zeroed right after allocation, so whatever fileName leaves unwritten
            // reads as the string terminator.
            _fileNameBuffer = Marshal.AllocCoTaskMem(0x4000);
            _fileTitleBuffer = Marshal.AllocCoTaskMem(0x4000);
            byte[] temp = new byte[(0x4000) + 2];
            System.Array.Clear(temp, 0, temp.Length);
            Marshal.Copy(temp, 0, _fileNameBuffer, 0x4000);
            Marshal.Copy(temp, 0, _fileTitleBuffer, 0x4000);

            _ofn.lStructSize = Marshal.SizeOf(typeof(OpenFileName));
            _ofn.hwndOwner = mOwner;

            // The dialog reads this only when a template flag is set, and none is set here.
            _ofn.hInstance = FileDialogNativeMethods.GetModuleHandle(null);
            _ofn.lpstrFile = _fileNameBuffer;
            _ofn.nMaxFile = MAX_PATH;
            // The dialog appends the default extension when the user types a name without one.
            _ofn.lpstrDefExt = Marshal.StringToCoTaskMemUni(defaultExtension);
            _ofn.lpstrFileTitle = _fileTitleBuffer;
            _ofn.nMaxFileTitle = MAX_PATH;
            _ofn.lpstrFilter = Marshal.StringToCoTaskMemUni(filter);
            // EnableHook makes the dialog call lpfnHook. With a hook, Explorer is needed to get
            // the Explorer-style layout that the control ids refer to, and EnableSizing is needed
            // to keep the dialog resizable.
            _ofn.Flags = OpenFileNameFlags.EnableSizing | OpenFileNameFlags.Explorer |
                OpenFileNameFlags.NoReadOnlyReturn | OpenFileNameFlags.EnableHook | OpenFileNameFlags.HideReadOnly;

            _ofn.FlagsEx = 0x01000000;


            _ofn.lpfnHook = MyHookProc;
            UnicodeEncoding enc = new UnicodeEncoding();
            byte[] fileNameBytes = enc.GetBytes(fileName);
            // No terminator is copied; the zeroed buffer supplies it, so fileName must stay under
            // 8192 characters.
            Marshal.Copy(fileNameBytes, 0, _fileNameBuffer, fileNameBytes.Length);


        }
        #endregion Constructors

        #region Modal dialog functions

        // To be set along with the event hookups.
        private Control mNavigation;
        public Control Navigation
        {
            get
            {
                return mNavigation;
            }
            set
            {
                mNavigation = value;
            }
        }


        /// <summary>
        /// Blocks until the dialog closes. Returns false both on cancel and on failure, which
        /// CommDlgExtendedError tells apart.
        /// </summary>
        public bool ShowOpen()
        {
            bool result = false;
            result = FileDialogNativeMethods.GetOpenFileName(ref _ofn);
            return result;
        }

        public bool ShowSave()
        {
            bool result = false;
            result = FileDialogNativeMethods.GetSaveFileName(ref _ofn);
            return result;
        }
        #endregion Modal dialog functions

        #region IDisposable Members
        /// <summary>
        /// Frees only the unmanaged buffers. Dispose suppresses this finalizer so they are not
        /// freed a second time.
        /// </summary>
        ~NativeCustomFileDialog()
        {
            Dispose(false);
        }
        #endregion IDisposable Members



        /// <summary>
        /// Replacement window procedure for the places bar. It logs WM_COMMAND and hands every
        /// message to the previous procedure.
        /// </summary>
        public IntPtr TopToolBarProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (hWnd == IntPtr.Zero)
                return IntPtr.Zero;

            // Both words come from wParam: the low word is the command id and the high word is the
            // notification code.
            uint lParamLo = WindowMessage.LOWORD((uint)wParam.ToInt64());
            uint lParamHi = WindowMessage.HIWORD((uint)wParam.ToInt64());
            if (msg == 0x0111) // WM_COMMAND
            {
                Trace.WriteLine(string.Format("Cmd Msg: 0x{0:X}, 0x{1:X}, 0x{2:X}.", lParamLo, lParamHi, lParam.ToInt64()));
            }

            if (mOldToolBarProc != IntPtr.Zero)
            {
                return FileDialogNativeMethods.CallWindowProc(mOldToolBarProc, hWnd, msg, wParam, lParam);
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Hook for the Explorer-style dialog. hWnd is the hook's child dialog, so controls of the
        /// real dialog are reached through GetParent. Returning zero leaves each message to the
        /// dialog's default handling.
        /// </summary>
        public IntPtr MyHookProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (hWnd == IntPtr.Zero)
                return IntPtr.Zero;

            switch (msg)
            {
                case WindowMessage.Size:
                    // The first size message moves the navigation control into place; later calls
                    // return early.
                    FindAndResizePanels(hWnd);
                    return IntPtr.Zero;

                case WindowMessage.Notify:
                    // lParam points at an OFNOTIFY owned by the dialog; its contents are copied
                    // out, not kept.
                    IntPtr lpOfNotify = lParam;
                    OfNotify ofNotify = (OfNotify)Marshal.PtrToStructure(lpOfNotify, typeof(OfNotify));
                    ushort code = IntPtr.Size == 8 ? (ushort)Marshal.ReadInt16(lpOfNotify, 16) : ofNotify.hdr.code;
                    IntPtr hwndParent = FileDialogNativeMethods.GetParent(hWnd);
                    if (code == CommonDlgNotification.SelChange)
                    {
                        // Repeats the panel swap, which does nothing after its first run.
                        this.FindAndResizePanels(hWnd);
                        StringBuilder path = new StringBuilder(MAX_PATH);
                        // CDM_GETFILEPATH must go to the real dialog, which is the hook window's
                        // parent. The buffer holds MAX_PATH characters.
                        uint result = FileDialogNativeMethods.SendMessage(hwndParent, CommonDlgMessage.CDM_GETFILEPATH, MAX_PATH, path);

                        string p = path.ToString();
                        UnicodeEncoding enc = new UnicodeEncoding();
                        byte[] converted = enc.GetBytes(p);
                        // Makes the current selection readable through SelectedPath while the
                        // dialog is still open.
                        Marshal.Copy(converted, 0, _fileNameBuffer, converted.Length);
                        Marshal.WriteInt16(_fileNameBuffer, converted.Length, 0);
                        if (this.SelectionChanged != null)
                        {
                            this.SelectionChanged(p);
                        }
                    }
                    else if (code == CommonDlgNotification.InitDone)
                    {
                        // Subclasses the places bar once per dialog object, keeping the old
                        // procedure for forwarding.
                        if (this.mNewToolbarProc == null)
                        {
                            IntPtr wnd = FileDialogNativeMethods.GetDlgItem(hwndParent, LeftSidePlacesViewId);
                            this.mNewToolbarProc = new OfnHookProc(TopToolBarProc);
                            mOldToolBarProc = FileDialogNativeMethods.SetWindowLongPtr(
                                wnd, FileDialogNativeMethods.GWLP_WNDPROC, Marshal.GetFunctionPointerForDelegate(this.mNewToolbarProc));
                        }
                    }
                    return IntPtr.Zero;

                case WindowMessage.InitDialog:
                    IntPtr hwndDlg = FileDialogNativeMethods.GetParent(hWnd); // hwnd, which is being sent, is the panel's hwnd
                    return IntPtr.Zero;

                default:
                    return IntPtr.Zero;
            }
        }

        private bool mNavPanelRemoved;
        /// <summary>
        /// Swaps the places bar for Navigation once. It measures the bar in dialog client
        /// coordinates, hides it, then parents Navigation to the dialog and moves it into that
        /// rectangle. Does nothing if Navigation is null.
        /// </summary>
        private void FindAndResizePanels(IntPtr hWnd)
        {
            if (this.mNavigation == null || mNavPanelRemoved == true)
                return;
            // Set before the work is done, so a failed native call is not retried on the next size
            // or selection message.
            mNavPanelRemoved = true;
            IntPtr parentWnd = FileDialogNativeMethods.GetParent(hWnd);
            IntPtr leftPanel = FileDialogNativeMethods.GetDlgItem(parentWnd, LeftSidePlacesViewId);

            // hide the left panel
            Rectangle clientRect = new Rectangle(0, 0, 0, 0);
            Rectangle leftPanelRect = new Rectangle(0, 0, 0, 0);
            RECT rc = new RECT();
            FileDialogNativeMethods.GetClientRect(parentWnd, ref rc);
            clientRect.X = rc.left;
            clientRect.Y = rc.top;
            clientRect.Width = rc.right - rc.left;
            clientRect.Height = rc.bottom - rc.top;
            RECT rc2 = new RECT();
            FileDialogNativeMethods.GetWindowRect(leftPanel, ref rc2);
            POINT point = new POINT();
            point.X = rc2.left;
            point.Y = rc2.top;
            // Both corners go through ScreenToClient because MoveWindow places a child in its
            // parent's client coordinates. For example, a bar at screen 110,240 in a dialog whose
            // client origin is at screen 100,200 lands at 10,40.
            FileDialogNativeMethods.ScreenToClient(parentWnd, ref point);
            POINT point2 = new POINT();
            point2.X = rc2.right;
            point2.Y = rc2.bottom;
            FileDialogNativeMethods.ScreenToClient(parentWnd, ref point2);
            leftPanelRect.X = point.X;
            leftPanelRect.Width = point2.X - point.X;
            leftPanelRect.Y = point.Y;
            leftPanelRect.Height = point2.Y - point.Y;
            FileDialogNativeMethods.SendMessage(parentWnd, CommonDlgMessage.CDM_HIDECONTROL, LeftSidePlacesViewId, 0);

            // The hwnd to use is the current open dialog
            FileDialogNativeMethods.SetParent(this.mNavigation.Handle, parentWnd);
            FileDialogNativeMethods.MoveWindow(this.mNavigation.Handle,
                leftPanelRect.X,
                leftPanelRect.Y,
                leftPanelRect.Width,
                leftPanelRect.Height,
                true);
        }
        #region Properties

        /// <summary>
        /// Reads up to the first null in the name buffer; this is valid only until Dispose frees
        /// the buffer.
        /// </summary>
        public string SelectedPath
        {
            get
            {
                return Marshal.PtrToStringUni(this._fileNameBuffer);
            }
        }

        #endregion Properties

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                System.GC.SuppressFinalize(this);
            }

            Marshal.FreeCoTaskMem(this._fileNameBuffer);
            Marshal.FreeCoTaskMem(this._fileTitleBuffer);
        }
        #endregion IDisposable
    }
}
