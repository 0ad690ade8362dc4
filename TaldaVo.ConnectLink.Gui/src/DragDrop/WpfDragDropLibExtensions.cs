/*
 * Converts a WPF Point to Win32Point, truncating each coordinate toward zero.
 */
using System.Windows;

namespace TaldaVo.ConnectLink.Gui.DragDrop
{
    public static class WpfDragDropLibExtensions
    {
        public static Win32Point ToWin32Point(this Point pt)
        {
            return new Win32Point { x = (int)pt.X, y = (int)pt.Y };
        }
    }
}
