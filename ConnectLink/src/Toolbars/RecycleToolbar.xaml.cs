using System.Windows;
using System.Windows.Controls;

namespace ConnectLink.Toolbars
{
    /// <summary>
    /// Interaction logic for RecycleToolbar.xaml
    /// </summary>
    public partial class RecycleToolbar : ToolBar
    {
        /// <summary>
        /// Holds only the named RecycleButton; no handlers are attached here.
        /// </summary>
        public RecycleToolbar()
        {
            InitializeComponent();
        }
    }
}
