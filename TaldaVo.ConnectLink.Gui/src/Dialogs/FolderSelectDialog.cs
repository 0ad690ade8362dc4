using System;
using System.Windows.Forms;

namespace TaldaVo.ConnectLink.Gui.Dialogs
{
    /// <summary>
    /// The system folder picker, owned by a window handle (WindowWrapper).
    /// </summary>
    public static class FolderSelectDialog
    {
        /// <summary>
        /// Returns the chosen folder, or null when the user cancels.
        /// </summary>
        public static string ShowFolderSelectDialog(IntPtr owner, string title)
        {
            using (var dialog = new FolderBrowserDialog { Description = title, ShowNewFolderButton = true })
            {
                return dialog.ShowDialog(new WindowWrapper(owner)) == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
