// Stand-in for the IMAPI2FS file system image: collects the folders added to its root and gives their
// files, one after another in name order, as the image stream that the stand-in burner writes. No
// ISO9660/UDF layout is produced.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IMAPI2.Interop
{
    public delegate void DFileSystemImage_EventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.BStr)] string currentFile, [In] int copiedSectors, [In] int totalSectors);

    public interface IFsiDirectoryItem
    {
        void AddTree(string sourceDirectory, bool includeBaseDirectory);
    }

    public interface IFileSystemImageResult
    {
        IStream ImageStream { get; }
    }

    public interface MsftFileSystemImage
    {
        IFsiDirectoryItem Root { get; }
        bool UseRestrictedCharacterSet { get; set; }
        int ISO9660InterchangeLevel { get; set; }
        bool StrictFileSystemCompliance { get; set; }
        FsiFileSystems FileSystemsToCreate { get; set; }
        string VolumeName { get; set; }
        object[] MultisessionInterfaces { get; set; }
        event DFileSystemImage_EventHandler Update;
        void ChooseImageDefaultsForMediaType(IMAPI_MEDIA_PHYSICAL_TYPE value);
        void ImportFileSystem();
        IFileSystemImageResult CreateResultImage();
    }

    public class MsftFileSystemImageClass : MsftFileSystemImage, IFsiDirectoryItem, IFileSystemImageResult
    {
        private readonly List<string> m_files = new List<string>();
        private IStream m_image;

        public event DFileSystemImage_EventHandler Update;

        public IFsiDirectoryItem Root { get { return this; } }
        public bool UseRestrictedCharacterSet { get; set; }
        public int ISO9660InterchangeLevel { get; set; }
        public bool StrictFileSystemCompliance { get; set; }
        public FsiFileSystems FileSystemsToCreate { get; set; }
        public string VolumeName { get; set; }
        public object[] MultisessionInterfaces { get; set; }

        public void ChooseImageDefaultsForMediaType(IMAPI_MEDIA_PHYSICAL_TYPE value)
        {
        }

        public void ImportFileSystem()
        {
        }

        public void AddTree(string sourceDirectory, bool includeBaseDirectory)
        {
            if (!Directory.Exists(sourceDirectory))
            {
                throw new COMException("Folder not found: " + sourceDirectory, unchecked((int)0x80070003));
            }
            m_files.AddRange(Directory.GetFiles(sourceDirectory, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal));
        }

        public IFileSystemImageResult CreateResultImage()
        {
            var image = new MemoryStream();
            long total = m_files.Sum(f => new FileInfo(f).Length);
            foreach (string file in m_files)
            {
                using (var source = File.OpenRead(file))
                {
                    source.CopyTo(image);
                }
                var handler = Update;
                if (handler != null)
                {
                    handler(this, file, (int)(image.Length / MsftDiscFormat2DataClass.SectorSize), (int)(total / MsftDiscFormat2DataClass.SectorSize));
                }
            }
            image.Position = 0;
            m_image = new ManagedIStream(image);
            return this;
        }

        public IStream ImageStream { get { return m_image; } }

        /// <summary>
        /// Read-only IStream over a managed stream.
        /// </summary>
        private class ManagedIStream : IStream
        {
            private readonly Stream m_stream;

            public ManagedIStream(Stream stream)
            {
                m_stream = stream;
            }

            public void Read(byte[] pv, int cb, IntPtr pcbRead)
            {
                int count = m_stream.Read(pv, 0, cb);
                if (pcbRead != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pcbRead, count);
                }
            }

            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
            {
                long position = m_stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
                if (plibNewPosition != IntPtr.Zero)
                {
                    Marshal.WriteInt64(plibNewPosition, position);
                }
            }

            public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
            {
                pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { cbSize = m_stream.Length, type = 2 };
            }

            public void Write(byte[] pv, int cb, IntPtr pcbWritten) { throw new NotSupportedException(); }
            public void SetSize(long libNewSize) { throw new NotSupportedException(); }
            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
            public void Commit(int grfCommitFlags) { }
            public void Revert() { throw new NotSupportedException(); }
            public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
            public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
            public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
        }
    }
}
