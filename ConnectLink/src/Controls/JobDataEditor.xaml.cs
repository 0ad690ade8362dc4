/*
 * Hosts an inner editor built from the XAML markup and exposes it, read-only, through DataEditor.
 */
using System.Windows.Controls;

namespace ConnectLink.Controls
{
    public partial class JobDataEditor : UserControl
    {
        public JobDataEditor()
        {
            // Loads the markup, which is where the dataEditor field gets set.
            InitializeComponent();
        }

        public TaldaVo.ConnectLink.Gui.Controls.JobDataEditor DataEditor
        {
            get
            {
                return this.dataEditor;
            }
        }
    }
}
