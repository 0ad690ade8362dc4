/*
 * Event data carrying the snapshot bitmap the player captures; the settable Image property lets
 * handlers replace it.
 */
using System;
using System.Drawing;

namespace TaldaVo.Media
{
    public class ImageCapturedEventArgs : EventArgs
    {
        #region Constructors

        public ImageCapturedEventArgs(Image image)
        {
            Image = image;
        }

        #endregion

        #region Properties

        public Image Image { get; set; }
        #endregion
    }
}
