using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace TaldaVo.Media
{
    /// <summary>
    /// Utility methods for use by media controls and converttions.
    /// </summary>
    public static class MediaUtilities
    {
        /// <summary>
        /// Returns media position of specified seconds (nanoseconds * 100).
        /// </summary>
        public static long SecondsToMediaTime(double seconds)
        {
            // A media unit represents 100 nanoseconds. A second is equivalent to 1,000,000,000 nanoseconds.
            return (long)(seconds * MEDIA_UNITS);
        }

        /// <summary>
        /// Returns media time converted to seconds.
        /// </summary>
        public static double MediaTimeToSeconds(long mediaTimeUnits)
        {
            // A media unit represents 100 nanoseconds. A second is equivalent to 1,000,000,000 nanoseconds.
            return mediaTimeUnits / (MEDIA_UNITS * 1.0);
        }

        private const long NANOSECONDS = 1000000000;

        /// <summary>
        /// Media units per second. One unit is 100 nanoseconds, so one second is 10,000,000 units.
        /// For example, 2.5 seconds becomes 25,000,000 units and back again.
        /// </summary>
        private const long MEDIA_UNITS = 10000000;

        /// <summary>
        /// Each read builds a new list, so callers get a separate read-only copy and cannot change
        /// the shared set.
        /// </summary>
        public static ReadOnlyCollection<String> ImageFileExtensions
        {
            get
            {
                List<String> imageFileExtensions = new List<String>();

                imageFileExtensions.Add(".jpg");
                imageFileExtensions.Add(".bmp");
                imageFileExtensions.Add(".png");
                imageFileExtensions.Add(".gif");

                return new ReadOnlyCollection<String>(imageFileExtensions);
            }
        }

        public static ReadOnlyCollection<String> VideoFileExtensions
        {
            get
            {
                List<String> videoFileExtensions = new List<String>();

                videoFileExtensions.Add(".avi");
                videoFileExtensions.Add(".mpg");
                videoFileExtensions.Add(".mp4");
                videoFileExtensions.Add(".mov");

                return new ReadOnlyCollection<String>(videoFileExtensions);
            }
        }

        /// <summary>
        /// Returns an image file type filter that works for OpenFileDialog and SaveFileDialog.
        /// </summary>
        public static String ImageFileDialogFilter
        {
            get
            {
                ReadOnlyCollection<String> imageFileExtensions = ImageFileExtensions;
                StringBuilder sb;

                sb = new StringBuilder();
                sb.Append("Image files (");

                int imageFileTypeCount = imageFileExtensions.Count;

                StringBuilder imageFileTypeFilter = new StringBuilder();

                // Patterns are joined with "; " and get no trailing separator, giving "*.jpg;
                // *.bmp; *.png; *.gif".
                for (int i = 0; i < imageFileTypeCount; i++)
                {
                    String imageFileExtension = imageFileExtensions[i];

                    imageFileTypeFilter.Append("*");
                    imageFileTypeFilter.Append(imageFileExtension);

                    if (i < imageFileTypeCount - 1)
                    {
                        imageFileTypeFilter.Append("; ");
                    }
                }

                // The pattern list appears twice: first inside the visible description, then after
                // the bar as the filter itself. Result: "Image files (*.jpg; *.bmp; *.png; *.gif)
                // | *.jpg; *.bmp; *.png; *.gif".
                sb.Append(imageFileTypeFilter.ToString());
                sb.Append(") | ");
                sb.Append(imageFileTypeFilter.ToString());

                return sb.ToString();
            }
        }
    }
}
