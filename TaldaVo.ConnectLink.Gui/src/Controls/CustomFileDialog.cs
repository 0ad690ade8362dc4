/*
 * Wraps NativeCustomFileDialog for WPF callers by turning an owner Window into a Win32 owner
 * handle. Each Show call creates a native dialog with a fixed picture filter and a "jpg" default
 * extension, shows it modally and disposes it. ShowSave also hands over the custom navigation
 * control, which replaces the dialog's places view. SendButtonEvent walks from that navigation
 * panel up to the dialog and posts a command to the places view.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    public class CustomFileDialog
    {
        public enum ButtonType
        {
            Desktop,
            MyComputer,
            MyDocuments

        }
        public enum EventType
        {
            MyComputer,
            MyDocuments,
            Desktop
        }
        private IntPtr mOwnerHandle = IntPtr.Zero;

        private Window mOwner;

        private Control mCustomNavigationControl;

        public CustomFileDialog()
        {
        }

        public CustomFileDialog(Window owner)
        {

            this.Owner = owner;
        }

        public CustomFileDialog(Window owner, Control customNavigtationMenu)
        {

            this.Owner = owner;
            mCustomNavigationControl = customNavigtationMenu;
        }


        public Window Owner
        {
            get { return mOwner; }
            set
            {
                // Assigning the same window again returns early, so the handle is not read a
                // second time.
                if (mOwner == value)
                { return; }

                mOwner = value;
                if (mOwner != null)
                {
                    // The handle is read only here; if the window has no HWND yet, Handle is
                    // IntPtr.Zero and the dialog opens without an owner.
                    WindowInteropHelper helper = new WindowInteropHelper(mOwner);
                    mOwnerHandle = helper.Handle;
                }
                else
                {
                    mOwnerHandle = IntPtr.Zero;
                }

            }
        }

        public bool? ShowSave()
        {
            // The using block frees the native dialog's buffers once the modal call returns; its
            // bool result converts to bool? implicitly.
            using (NativeCustomFileDialog fileDialog = new NativeCustomFileDialog(mOwnerHandle, "jpg",
                "", "Picture files (*.JPG;*.GIF;*.PNG)\0*.jpg;*.gif;*.png\0\0"))
            {
                fileDialog.Navigation = mCustomNavigationControl;
                return fileDialog.ShowSave();
            }
        }

        public bool? ShowOpen(bool hideDefaultNavigation)
        {
            using (NativeCustomFileDialog fileDialog = new NativeCustomFileDialog(mOwnerHandle, "jpg",
                "", "Picture files (*.JPG;*.GIF;*.PNG)\0*.jpg;*.gif;*.png\0\0"))
            {
                return fileDialog.ShowOpen();
            }
        }

        public static void SendButtonEvent(IntPtr navigationPanel, EventType eventType)
        {
            IntPtr hDlg = navigationPanel;
            if (hDlg == IntPtr.Zero)
                return;
            // The navigation panel is reparented into the dialog, so its parent is the window
            // holding the places view.
            hDlg = NativeCustomFileDialog.FileDialogNativeMethods.GetParent(hDlg);
            if (hDlg == IntPtr.Zero)
                return;
            IntPtr comboBox = NativeCustomFileDialog.FileDialogNativeMethods.GetDlgItem(hDlg, NativeCustomFileDialog.LeftSidePlacesViewId);
            if (comboBox == IntPtr.Zero)
                return;
            uint lParam = 0U;

            if (eventType == EventType.MyComputer)
            {
                // MakeLong keeps the id in the low word and zero in the high word, so the result
                // here is 41063.
                lParam = NativeCustomFileDialog.WindowMessage.MakeLong(41063, 0);
            }
            else if (eventType == EventType.Desktop)
            {
                lParam = NativeCustomFileDialog.WindowMessage.MakeLong(41061, 0);
            }
            else if (eventType == EventType.MyDocuments)
            {
                lParam = NativeCustomFileDialog.WindowMessage.MakeLong(41062, 0);
            }
            else
            {
                return;
            }
            // The packed id goes as wParam with lParam zero; PostMessage returns without waiting
            // for the dialog to act.
            NativeCustomFileDialog.FileDialogNativeMethods.PostMessage(comboBox, NativeCustomFileDialog.WindowMessage.WM_COMMAND, lParam, 0U);
        }
    }
}
