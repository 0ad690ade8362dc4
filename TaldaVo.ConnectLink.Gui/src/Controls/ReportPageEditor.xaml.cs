using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Editor that JobPageEditor shows instead of its tabs for a quick-report session.
    /// </summary>
    public partial class ReportPageEditor : UserControl
    {
        public ReportPageEditor()
        {
            InitializeComponent();
        }
    }
}
