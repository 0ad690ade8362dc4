namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Checksums of downloaded update packages.
    /// </summary>
    public static partial class HashGenerator
    {
        /// <summary>
        /// CRC-32 of a file's bytes as eight upper-case hex digits, the form of the update server's update_crc.
        /// </summary>
        public static string FileCRC32(string path)
        {
            return TorveZo.Hqx.Common.Utilities.HashGenerator.FileCRC32(path);
        }
    }
}
