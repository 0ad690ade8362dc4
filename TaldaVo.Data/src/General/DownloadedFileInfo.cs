/*
 * Holds a named downloaded file: its bytes, a hash string, the compression type, and the
 * compressed and uncompressed sizes. Only the name is fixed at construction, and every other value
 * is set later through properties. Serialization is custom. GetObjectData writes a version number
 * and every field under fixed keys, and the protected constructor reads the same keys back, so any
 * key renamed in one method must be renamed in the other.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace TaldaVo.Data.General
{
    [Serializable]
    public class DownloadedFileInfo : ISerializable
    {
        #region Member Variables

        /// <summary>
        /// Written as DownloadedFileInfoVersion. The deserializing constructor reads it into a
        /// local but does not branch on it.
        /// </summary>
        private const int VERSION = 1;

        private readonly string mFileName;

        private long mCompressedSize;
        private CompressionType mCompression;

        /// <summary>
        /// The FileData property returns and stores this same array reference, so callers share the
        /// buffer.
        /// </summary>
        private byte[] mFileData;

        private string mFileHash;
        private long mUncompressedSize;

        public enum CompressionType
        {
            None,
            GZip
        }

        #endregion

        #region Constructors

        public DownloadedFileInfo(string fileName)
        {
            mFileName = fileName;
        }

        /// <summary>
        /// SerializationInfo throws SerializationException for any key that is missing, so a
        /// payload lacking any one of these keys cannot be read.
        /// </summary>
        protected DownloadedFileInfo(SerializationInfo info, StreamingContext context)
        {
            int ver = info.GetInt32("DownloadedFileInfoVersion");

            mFileName = info.GetString("FileName");
            mFileHash = info.GetString("FileHash");
            mCompression = (CompressionType)info.GetValue("Compression", typeof(CompressionType));

            mCompressedSize = info.GetInt64("CompressedSize");
            // Assigned through the UncompressedSize property, whose setter only stores the value.
            UncompressedSize = info.GetInt64("UncompressedSize");

            mFileData = (byte[])info.GetValue("FileData", typeof(byte[]));
        }
        #endregion


        #region Properties

        /// <summary>
        /// Gets the file name.
        /// </summary>
        public string FileName { get { return mFileName; } }

        /// <summary>
        /// Gets or sets the file hash.
        /// </summary>
        public string FileHash { get { return mFileHash; } set { mFileHash = value; } }

        /// <summary>
        /// Gets or sets the type of compression.
        /// </summary>
        /// <value>The compression.</value>
        public CompressionType Compression { get { return mCompression; } set { mCompression = value; } }

        /// <summary>
        /// Gets or sets the size of the compressed file.
        /// </summary>
        public long CompressedSize { get { return mCompressedSize; } set { mCompressedSize = value; } }

        /// <summary>
        /// Gets or sets the actual size of the uncompressed file.
        /// </summary>
        public long UncompressedSize { get { return mUncompressedSize; } set { mUncompressedSize = value; } }

        /// <summary>
        /// Gets or sets the file data.
        /// </summary>
        public byte[] FileData { get { return mFileData; } set { mFileData = value; } }

        #endregion

        public override string ToString()
        {
            StringBuilder outStr = new StringBuilder ();

            // FileData is left out, so the text stays short however large the file is. Lines are
            // separated by CRLF.
            outStr.AppendFormat ("File Name: {0}\r\nHash = {1}\r\nCompressionType = {2}\r\nCompressed Size = {3}\r\nUncompressed Size = {4}",
                                 mFileName, mFileHash, mCompression, mCompressedSize, mUncompressedSize);
            return outStr.ToString ();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DownloadedFileInfoVersion", VERSION);

            info.AddValue("FileName", mFileName);
            info.AddValue("FileHash", mFileHash);
            info.AddValue("Compression", mCompression);

            info.AddValue("CompressedSize", mCompressedSize);
            info.AddValue("UncompressedSize", mUncompressedSize);

            info.AddValue("FileData", mFileData);
        }
    }
}
