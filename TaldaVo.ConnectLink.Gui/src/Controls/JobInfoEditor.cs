/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    public partial class JobInfoEditor : UserControl
    {
        public JobInfoEditor()
        {
            InitializeComponent();
        }
    }
}
