using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using ComIDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace TaldaVo.ConnectLink.Gui.DragDrop
{
    /// <summary>
    /// A point in window pixels, as the shell drag image helpers take it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32Point
    {
        public int x;
        public int y;
    }
}

namespace TaldaVo.ConnectLink.Gui.DragDrop.WpfExtensions
{
    [ComImport, Guid("4657278B-411B-11d2-839A-00C04FD918D0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDropTargetHelper
    {
        void DragEnter(IntPtr hwndTarget, ComIDataObject dataObject, ref Win32Point pt, int effect);
        void DragLeave();
        void DragOver(ref Win32Point pt, int effect);
        void Drop(ComIDataObject dataObject, ref Win32Point pt, int effect);
        void Show(bool show);
    }

    [ComImport, Guid("DE5BF786-477A-11d2-839D-00C04FD918D0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDragSourceHelper
    {
        void InitializeFromBitmap(IntPtr dragImage, ComIDataObject dataObject);
        void InitializeFromWindow(IntPtr hwnd, ref Win32Point pt, ComIDataObject dataObject);
    }

    /// <summary>
    /// The shell's drag-image helper object (CLSID_DragDropHelper).
    /// </summary>
    [ComImport, Guid("4657278A-411B-11d2-839A-00C04FD918D0")]
    internal class DragDropHelper
    {
    }

    /// <summary>
    /// Lets the shell draw the drag image over a WPF drop target. Every call does nothing where
    /// the shell helper or a COM data object is not available.
    /// </summary>
    public static class DropTargetHelper
    {
        [ThreadStatic] private static IDropTargetHelper sHelper;

        private static IDropTargetHelper Helper
        {
            get
            {
                if (sHelper == null)
                {
                    try { sHelper = (IDropTargetHelper)new DragDropHelper(); }
                    catch (Exception) { }
                }
                return sHelper;
            }
        }

        public static void DragEnter(Window window, IDataObject data, Point cursorPosition, DragDropEffects effect)
        {
            var com = data as ComIDataObject;
            if (window == null || com == null || Helper == null)
                return;
            var pt = cursorPosition.ToWin32Point();
            Helper.DragEnter(new WindowInteropHelper(window).Handle, com, ref pt, (int)effect);
        }

        public static void DragOver(Point cursorPosition, DragDropEffects effect)
        {
            if (Helper == null)
                return;
            var pt = cursorPosition.ToWin32Point();
            Helper.DragOver(ref pt, (int)effect);
        }

        public static void DragLeave(IDataObject data)
        {
            if (Helper != null)
                Helper.DragLeave();
        }

        public static void Drop(IDataObject data, Point cursorPosition, DragDropEffects effect)
        {
            var com = data as ComIDataObject;
            if (com == null || Helper == null)
                return;
            var pt = cursorPosition.ToWin32Point();
            Helper.Drop(com, ref pt, (int)effect);
        }
    }

    /// <summary>
    /// Starts a drag of the given data formats from a WPF element, with the element's window as
    /// the shell drag image.
    /// </summary>
    public static class DragSourceHelper
    {
        public static DragDropEffects DoDragDrop(this UIElement dragSource, Point cursorOffset, DragDropEffects allowedEffects,
            params KeyValuePair<string, object>[] data)
        {
            var dataObject = new DataObject();
            foreach (var item in data)
                dataObject.SetData(item.Key, item.Value);

            try
            {
                var helper = (IDragSourceHelper)new DragDropHelper();
                var source = PresentationSource.FromVisual(dragSource) as HwndSource;
                if (source != null)
                {
                    var pt = cursorOffset.ToWin32Point();
                    helper.InitializeFromWindow(source.Handle, ref pt, dataObject);
                }
            }
            catch (Exception)
            {
                // Without the shell helper the drag runs with the default cursor only.
            }

            return System.Windows.DragDrop.DoDragDrop(dragSource, dataObject, allowedEffects);
        }
    }
}
