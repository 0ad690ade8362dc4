using System.IO;

namespace TorveZo.Hqx.Common.Utilities
{
    /// <summary>
    /// Checksums of downloaded files.
    /// </summary>
    public static class HashGenerator
    {
        private static readonly uint[] Crc32Table = CreateCrc32Table();

        /// <summary>
        /// CRC-32 (IEEE 802.3) of a file's bytes as eight upper-case hex digits.
        /// </summary>
        public static string FileCRC32(string path)
        {
            uint crc = 0xFFFFFFFF;
            var buffer = new byte[4096];
            using (var stream = File.OpenRead(path))
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        crc = Crc32Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                    }
                }
            }
            return (~crc).ToString("X8");
        }

        private static uint[] CreateCrc32Table()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
