// Stand-in for the TaldaVo download services: hash, size, streamed and compressed download of the
// files in the firmware folder, found by file name.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using TaldaVo.Common;
using TaldaVo.Data.General;
using TaldaVo.WebServiceInterfaces;

namespace TaldaVo.WebServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DownloadServices : ITaldaVoDownloadServices
    {
        private readonly string m_fileFolder;

        public DownloadServices(string fileFolder)
        {
            m_fileFolder = fileFolder;
        }

        public int Ping()
        {
            return int.MinValue;
        }

        public void ReloadLogins()
        {
        }

        /// <summary>
        /// The MD5 of the file's content, as lower-case hex.
        /// </summary>
        public string ComputeFileHash(string fileName)
        {
            using (MD5 md5 = MD5.Create())
            using (Stream file = File.OpenRead(FindFile(fileName)))
            {
                return BitConverter.ToString(md5.ComputeHash(file)).Replace("-", "").ToLowerInvariant();
            }
        }

        public long GetFileSizeInBytes(string fileName)
        {
            return new FileInfo(FindFile(fileName)).Length;
        }

        public byte[] DownloadFileChunk(string fileName, long startingOffset, int chunkSizeInBytes)
        {
            using (Stream file = File.OpenRead(FindFile(fileName)))
            {
                file.Seek(startingOffset, SeekOrigin.Begin);
                byte[] chunk = new byte[Math.Max(0, Math.Min(chunkSizeInBytes, file.Length - startingOffset))];
                int read = 0;
                while (read < chunk.Length)
                {
                    read += file.Read(chunk, read, chunk.Length - read);
                }
                return chunk;
            }
        }

        /// <summary>
        /// The file as a serialized DownloadedFileInfo: its content compressed with GZip, the MD5 of
        /// the content and both sizes.
        /// </summary>
        public byte[] GetFileWithCompression(string filename)
        {
            string path = FindFile(filename);
            byte[] content = File.ReadAllBytes(path);
            MemoryStream compressed = new MemoryStream();
            using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress))
            {
                gzip.Write(content, 0, content.Length);
            }
            byte[] data = compressed.ToArray();
            return GeneralUtilities.SerializeObjectToByteArray(new DownloadedFileInfo(Path.GetFileName(path))
            {
                FileHash = ComputeFileHash(filename),
                Compression = DownloadedFileInfo.CompressionType.GZip,
                CompressedSize = data.Length,
                UncompressedSize = content.Length,
                FileData = data
            });
        }

        public RemoteFileInfo DownloadFile(DownloadRequest request)
        {
            FileInfo file = new FileInfo(FindFile(request.FileName));
            return new RemoteFileInfo { FileName = file.Name, Length = file.Length, FileByteStream = file.OpenRead() };
        }

        /// <summary>
        /// Requests carry the file name only; the file is looked for anywhere under the folder.
        /// </summary>
        private string FindFile(string fileName)
        {
            string name = Path.GetFileName(fileName ?? string.Empty);
            string path = name.Length == 0 ? null : Directory.GetFiles(m_fileFolder, name, SearchOption.AllDirectories).FirstOrDefault();
            if (path == null)
            {
                throw new FaultException("File not found: " + fileName);
            }
            return path;
        }
    }
}
