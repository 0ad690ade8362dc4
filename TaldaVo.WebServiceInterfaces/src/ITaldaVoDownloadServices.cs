using System.ServiceModel;

namespace TaldaVo.WebServiceInterfaces
{
    /// <summary>
    /// Services used to download files from the server
    /// </summary>
    [ServiceContract]
    public interface ITaldaVoDownloadServices
        :ITaldaVoWebService
    {

        /// <summary>
        /// Computes the Hash of the file
        /// </summary>
        /// <param name="fileName">The filename on the client side</param>
        /// <returns>A hash string representing hashed result</returns>
        [OperationContract]
        string ComputeFileHash(string fileName);

        /// <summary>
        /// Gets the file size in bytes
        /// </summary>
        /// <param name="fileName">The filename</param>
        /// <returns>file length</returns>
        [OperationContract]
        long GetFileSizeInBytes(string fileName);

        /// <summary>
        /// Dowloads a chunk of a file starting from an offset going for 
        /// a specific number of bytes
        /// </summary>
        /// <param name="fileName">The filename to download</param>
        /// <param name="startingOffset">The start point</param>
        /// <param name="chunkSizeInBytes">The number of bytes to read</param>
        /// <returns>An array of bytes</returns>
        [OperationContract]
        byte[] DownloadFileChunk(string fileName, long startingOffset, int chunkSizeInBytes);
        
        /// <summary>
        /// Downloads a file in compressed form
        /// </summary>
        /// <param name="filename">The filename to download</param>
        /// <returns>byte[] contents...</returns>
        [OperationContract]
        byte[] GetFileWithCompression(string filename);

        /// <summary>
        /// Downloads a file
        /// </summary>
        /// <param name="request">The download request</param>
        /// <returns>Remote File Info response</returns>
        [OperationContract]
        RemoteFileInfo DownloadFile(DownloadRequest request);

    }
}
