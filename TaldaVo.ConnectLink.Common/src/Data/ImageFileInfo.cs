using System;
using System.Windows;

namespace TaldaVo.ConnectLink.Common.Data
{
    /// <summary>
    /// Holds information about an image file.
    /// </summary>
    public class ImageFileInfo : MediaFileInfo
    {
        private int m_frameCount;
        private double m_height;
        private double m_horizontalResolution;
        private double m_verticalResolution;
        private double m_width;
        private int m_bitsPerSample;
        private DateTime? m_creationDate;
        private string m_title = string.Empty;
        private string m_subject = string.Empty;
        private string m_author = string.Empty;
        private string m_comments = string.Empty;

        private string m_cameraMake = string.Empty;
        private string m_cameraModel = string.Empty;
        private string m_applicationName = string.Empty;
        /// <summary>
        /// Create the image file information by providing a file path.
        /// </summary>
        /// <param name="filePath">The path to the file on disk.</param>
        /// <param name="fileSizeInkBytes">The size of the file in KBytes.</param>
        public ImageFileInfo(string filePath, float fileSizeInkBytes)
            : base(filePath, fileSizeInkBytes)
        {
        }


        /// <summary>
        /// Gets or sets the date of the image.
        /// </summary>
        public DateTime? Date
        {
            get { return m_creationDate; }
            set
            {
                // Nullable comparison, so going from null to a value, or from a value to null,
                // counts as a change and raises the notification.
                if (m_creationDate != value)
                {
                    m_creationDate = value;
                    OnPropertyChanged("Date");
                }
            }
        }

        /// <summary>
        /// Gets the number of frames in the image.
        /// </summary>
        public int FrameCount
        {
            get { return m_frameCount; }
            set
            {
                if (m_frameCount != value)
                {
                    m_frameCount = value;
                    OnPropertyChanged("FrameCount");
                }
            }
        }

        /// <summary>
        /// Gets the height of the image.
        /// </summary>
        public double Height
        {
            get { return m_height; }
        }

        /// <summary>
        ///  Gets or sets the horizontal resolution of the image.
        /// </summary>
        public double HorizontalResolution
        {
            get { return m_horizontalResolution; }
            set
            {
                if (m_horizontalResolution != value)
                {
                    m_horizontalResolution = value;
                    OnPropertyChanged("HorizontalResolution");
                }
            }
        }

        /// <summary>
        /// Gets or sets the vertical resolution of the image.
        /// </summary>
        public double VerticalResolution
        {
            get { return m_verticalResolution; }
            set
            {
                if (m_verticalResolution != value)
                {
                    m_verticalResolution = value;
                    OnPropertyChanged("VerticalResolution");
                }
            }
        }

        /// <summary>
        /// Gets the dimensions (i.e. width x height) in pixels of the image.
        /// </summary>
        public string Dimensions
        {
            // Shows the raw double values, for example "640 x 480".
            get { return string.Format("{0} x {1}", m_width, m_height); }
        }

        /// <summary>
        /// Gets the width of the image.
        /// </summary>
        public double Width
        {
            get { return m_width; }
        }

        /// <summary>
        /// Sets the size of the frame in pixels.
        /// </summary>
        public void SetFrameSize(Size frameSize)
        {
            // Width and height are set without a change notification, so bound views of Width,
            // Height and Dimensions do not refresh by themselves.
            m_height = frameSize.Height;
            m_width = frameSize.Width;
        }


        /// <summary>
        /// Gets the creation title of the image or an empty string.
        /// </summary>
        public string Title
        {
            get { return m_title; }
            set
            {
                if (m_title != value)
                {
                    // Null is stored as an empty string. Setting null when the value is already
                    // empty still raises a notification, because null differs from the empty
                    // string.
                    m_title = value ?? string.Empty;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Gets the ApplicationName or an empty string.
        /// </summary>
        public string ApplicationName
        {
            get { return m_applicationName; }
            set
            {
                if (m_applicationName != value)
                {
                    m_applicationName = value ?? string.Empty;
                    OnPropertyChanged("ApplicationName");
                }
            }
        }

        /// <summary>
        /// Gets the CameraMake or an empty string.
        /// </summary>
        public string CameraMake
        {
            get { return m_cameraMake; }
            set
            {
                if (m_cameraMake != value)
                {
                    m_cameraMake = value ?? string.Empty;
                    OnPropertyChanged("CameraMake");
                }
            }
        }



        /// <summary>
        /// Gets the CameraModel or an empty string.
        /// </summary>
        public string CameraModel
        {
            get { return m_cameraModel; }
            set
            {
                if (m_cameraModel != value)
                {
                    m_cameraModel = value ?? string.Empty;
                    OnPropertyChanged("CameraModel");
                }
            }
        }


        /// <summary>
        /// Gets the image Subject or an empty string.
        /// </summary>
        public string Subject
        {
            get { return m_subject; }
            set
            {
                if (m_subject != value)
                {
                    m_subject = value ?? string.Empty;
                    OnPropertyChanged("Subject");
                }
            }
        }


        /// <summary>
        /// Gets the creation author of the image or an empty string.
        /// </summary>
        public string Author
        {
            get { return m_author; }
            set
            {
                if (m_author != value)
                {
                    m_author = value ?? string.Empty;
                    OnPropertyChanged("Author");
                }
            }
        }

        /// <summary>
        /// Gets the creation Bits Per Sample for each channel.
        /// </summary>
        public int BitsPerSample
        {
            get { return m_bitsPerSample; }
            set
            {
                if (m_bitsPerSample != value)
                {
                    m_bitsPerSample = value;
                    OnPropertyChanged("BitsPerSample");
                }
            }
        }

        /// <summary>
        /// Gets the creation comments on the image or an empty string.
        /// </summary>
        public string Comments
        {
            get { return m_comments; }
            set
            {
                if (m_comments != value)
                {
                    m_comments = value ?? string.Empty;
                    OnPropertyChanged("Comments");
                }
            }
        }

    }
}
