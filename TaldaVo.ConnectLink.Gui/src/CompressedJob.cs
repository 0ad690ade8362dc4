using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Gui
{
    /// <summary>
    /// A job that may still be packed in an archive; GuiHelpers.TryExtractJob unpacks it into a
    /// folder and points the job there.
    /// </summary>
    public class CompressedJob : DatabaseJob
    {
        public bool IsCompressed { get; set; }

        public string ArchiveFileName { get; set; }
    }
}
