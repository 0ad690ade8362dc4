using System;
using System.IO;
using System.ServiceModel;

namespace TaldaVo.WebServiceInterfaces
{
    /// <summary>
    /// A streamed file transfer message: the file's name and length as headers, its content as the body.
    /// </summary>
    [MessageContract]
    public class RemoteFileInfo : IDisposable
    {
        /// <summary>
        /// Filename, only the FILENAME, not the full path
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string FileName;

        /// <summary>
        /// The file length in bytes
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public long Length;

        /// <summary>
        /// The file content
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream;

        public void Dispose()
        {
            if (FileByteStream != null)
            {
                FileByteStream.Close();
                FileByteStream = null;
            }
        }
    }
}
