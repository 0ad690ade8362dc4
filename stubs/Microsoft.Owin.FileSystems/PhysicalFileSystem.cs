// Stand-in for the Microsoft.Owin.FileSystems package (not served): a folder on disk that the
// static file stand-in serves from.
using System;
using System.IO;

namespace Microsoft.Owin.FileSystems
{
    public class PhysicalFileSystem
    {
        private readonly string _root;

        public PhysicalFileSystem(string root)
        {
            _root = Path.GetFullPath(root);
        }

        /// <summary>
        /// Finds the file at subpath ("/a/b.js") below the root; paths that leave the root, and
        /// folders, are not found.
        /// </summary>
        public bool TryGetFilePath(string subpath, out string physicalPath)
        {
            physicalPath = Path.GetFullPath(Path.Combine(_root, subpath.TrimStart('/')));
            return physicalPath.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                   && File.Exists(physicalPath);
        }
    }
}
