/*
 * Holds one clip mark: a text and an image, fixed at construction and exposed read-only.
 */
using System;
using System.Windows.Media.Imaging;

using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Data
{
    public class ClipMark : DatabaseItem
    {
        private String mText;
        private BitmapSource mImage;

        /// <summary>
        /// Passes the invalid id and guid to the base, so a new mark starts with no database
        /// identity.
        /// </summary>
        public ClipMark(String text, BitmapSource image) : base(DatabaseItem.InvalidId, DatabaseItem.InvalidGuid)
        {
            mText = text;
            mImage = image;
        }

        public String Text
        {
            get { return mText; }
        }

        public BitmapSource Image
        {
            get { return mImage; }
        }
    }
}
