/*
 * The contract every editing tool meets: Install attaches it to an image and overlay, Apply or
 * Discard ends the edit, Remove detaches it, and GetImage renders the result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using TaldaVo.ConnectLink.ImageEditor.Controls;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
    public interface IToolItemBase
    {
        void Install(HistoryCommandStack undoStack, ControlFloater floater, Image imgSrc, Grid adornmentLayer);
        void Remove();

        void Discard();
        void Apply();

        BitmapSource GetImage();
    }
}
