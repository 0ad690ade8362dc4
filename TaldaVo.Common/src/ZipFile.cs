/*
 * Wraps a System.IO.Packaging Package to build zip archives. Open creates or opens the package,
 * AddFile and AddFolder write files into it as parts, and Close or Dispose flushes and releases
 * it. Every add goes through AddFileToFolder, which copies one file's bytes into a new part named
 * by its folder path plus file name. AddSubFolder recurses through a directory tree, building that
 * folder path as it goes. Adds need the open package, so they must come before Close.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;

namespace TaldaVo.Common
{
    public class ZipFile : IDisposable
    {
        public enum CompressionMethod
        {
            // ReSharper disable UnusedMember.Global
            NoCompression = -1,
            /// <summary>
            /// These are the CompressionOption values cast through int, so AddFileToFolder can cast
            /// them back. NoCompression's -1 matches CompressionOption.NotCompressed.
            /// </summary>
            FastCompression = (int)CompressionOption.Fast,
            MaximumCompression = (int)CompressionOption.Maximum,
            NormalCompression = (int)CompressionOption.Normal
            // ReSharper restore UnusedMember.Global
        }

        private Package m_zipPackage;
        /// <summary>
        /// Left unset it is zero, which is CompressionOption.Normal's value, so plain AddFile and
        /// AddFolder compress normally.
        /// </summary>
        private CompressionMethod m_defaultCompressionMethod;

        private ZipFile() { /* No default constructor */ }

        private ZipFile(Package zipPackage)
        {
            m_zipPackage = zipPackage;
        }

        public CompressionMethod DefaultCompressionMethod
        {
            get
            {
                return m_defaultCompressionMethod;
            }
            set
            {
                m_defaultCompressionMethod = value;
            }
        }

        public static ZipFile Open(string fullPath, FileMode mode)
        {
            // FileShare.None holds the archive exclusively until Close.
            var package = Package.Open(fullPath, mode, FileAccess.ReadWrite, FileShare.None);
            ZipFile zipFile = null;
            if (package != null)
            {
                zipFile = new ZipFile(package);
            }

            return zipFile;
        }

        public static ZipFile Open(string fullPath, FileMode mode, CompressionMethod defaultCompressionMethod)
        {
            var zipFile = Open(fullPath, mode);
            zipFile.DefaultCompressionMethod = defaultCompressionMethod;
            return zipFile;
        }

        public void Close()
        {
            if (m_zipPackage != null)
            {
                // Flush commits the written parts before Close. Clearing the field makes a second
                // Close or Dispose do nothing.
                m_zipPackage.Flush();
                m_zipPackage.Close();
                m_zipPackage = null;
            }
        }

        public void AddFile(string fileToAdd, CompressionMethod compressionMethod)
        {
            AddFileToFolder(fileToAdd, string.Empty, compressionMethod);
        }

        public void AddFile(string fileToAdd)
        {
            AddFileToFolder(fileToAdd, string.Empty, m_defaultCompressionMethod);
        }

        private void AddFileToFolder(string fileToAdd, string parentFolders, CompressionMethod compressionMethod)
        {
            using (var fileStream = File.Open(fileToAdd, 
                FileMode.Open, 
                FileAccess.Read, 
                FileShare.ReadWrite))
            {
                // Example: AddFolder on a folder named data that holds logs\a.txt reaches here
                // with parentFolders "data\logs", giving data\logs\a.txt as the relative path for
                // the part URI. AddFile passes an empty folder, so its part sits at the archive
                // root.
                var uri = PackUriHelper.CreatePartUri(new Uri(Path.Combine(parentFolders, Path.GetFileName(fileToAdd))
                    , UriKind.Relative));

                // Package.CreatePart throws if a part with this URI already exists, so adding two
                // files with the same name to one folder fails.
                var zipPart = m_zipPackage.CreatePart(uri, 
                    "application/octet-stream", 
                    (CompressionOption)compressionMethod);

                CopyStream(fileStream, zipPart.GetStream());
            }
        }

        private static void CopyStream(Stream source, Stream target)
        {
            // Copies in 4096-byte chunks until Read returns zero at the end of the stream.
            const int bufSize = 0x1000;
            var buf = new byte[bufSize];
            var bytesRead = 0;
            while ((bytesRead = source.Read(buf, 0, bufSize)) > 0)
            {
                target.Write(buf, 0, bytesRead);
            }
        }

        private void AddSubFolder(string folderToAdd, string parentFolders, CompressionMethod compressionMethod)
        {
            // FullName gives absolute paths, and Path.Combine returns an absolute second argument
            // unchanged, so the combines below pass these paths straight through.
            var filesInFolder =
                new DirectoryInfo(folderToAdd).GetFiles("*.*").Select(p => p.FullName);

            var foldersInFolder =
                new DirectoryInfo(folderToAdd).GetDirectories().Select(p => p.FullName);

            // Only the folder's own name is appended, so archive paths start at folderToAdd's last
            // segment rather than at the drive root.
            var currentFolder = Path.Combine(parentFolders, Path.GetFileName(folderToAdd));
            foreach (var fileDescripter in filesInFolder)
            {
                AddFileToFolder(Path.Combine(folderToAdd, fileDescripter), 
                    currentFolder,
                    compressionMethod);
            }

            foreach (var folderDescripter in foldersInFolder)
            {
                AddSubFolder(Path.Combine(folderToAdd, folderDescripter), 
                    currentFolder,
                    compressionMethod); 
            }
        }

        public void AddFolder(string folderToAdd)
        {
            AddSubFolder(folderToAdd, string.Empty, m_defaultCompressionMethod);
        }

        public void AddFolder(string folderToAdd, CompressionMethod compressionMethod)
        {
            AddSubFolder(folderToAdd, string.Empty, compressionMethod);
        }

        public void UnzipContents(string destinationFolder)
        {
            throw new NotImplementedException("ZipFile.UnzipContents is not implemented.");
        }

        public void Dispose()
        {
            Close();
        }
    }
}
