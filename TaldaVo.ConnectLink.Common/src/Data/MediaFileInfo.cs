using System.IO;

namespace TaldaVo.ConnectLink.Common.Data
{
    /// <summary>
    /// A base for common media file information.
    /// </summary>
    public abstract class MediaFileInfo : PropertyChangedBase
    {
        private readonly float m_fileSizeKBytes;
        private readonly string m_filePath = string.Empty;
        private readonly string m_fileName = string.Empty;
        private readonly string m_location = string.Empty;

        /// <summary>
        /// Create the media file information by providing a file path.
        /// </summary>
        /// <param name="filePath">The path to the file on disk.</param>
        /// <param name="fileSizeInkBytes">The size of the file in KBytes.</param>
        protected MediaFileInfo(string filePath, float fileSizeInkBytes)
        {
            // With a null path, the name and location stay as empty strings.
            if (filePath != null)
            {
                m_filePath = filePath;

                // update the file name.
                var folderInfo = new FileInfo(filePath);
                m_fileName = folderInfo.Name;
                // This is null for a root path, so Location can be null despite its initial value.
                m_location = folderInfo.DirectoryName;
            }
            // A zero or negative size is stored as 0.
            if (fileSizeInkBytes > 0)
            {
                m_fileSizeKBytes = fileSizeInkBytes;
            }
        }

        /// <summary>
        /// Gets the size of the image file in KBytes.
        /// </summary>
        public float FileSizeInKBytes
        {
            get { return m_fileSizeKBytes; }
        }

        /// <summary>
        /// Gets the file size in bytes.
        /// </summary>
        public long FileSizeInBytes
        {
            // Truncated toward zero, for example 1.5 KB gives 1536 bytes and 0.0005 KB gives 0
            // bytes.
            get { return (long)(m_fileSizeKBytes * 1024); }
        }

        /// <summary>
        /// The path to the full file (including the file name).
        /// </summary>
        public string FilePath
        {
            get { return m_filePath; }
        }

        /// <summary>
        /// Gets the name of the file i.e. the last part of the file path.
        /// </summary>
        public string FileName
        {
            get { return m_fileName; }
        }

        /// <summary>
        /// Gets the location of the file i.e. the first part of the file path.
        /// </summary>
        public string Location
        {
            get { return m_location; }
        }
    }
}
