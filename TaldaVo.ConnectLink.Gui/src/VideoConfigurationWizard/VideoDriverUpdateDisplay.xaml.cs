/*
 * Code-behind that only loads the control's XAML content and adds no behavior of its own.
 */
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.VideoConfigurationWizard
{
    /// <summary>
    /// Interaction logic for VideoDriverUpdateDisplay.xaml
    /// </summary>
    public partial class VideoDriverUpdateDisplay : UserControl
    {
        public VideoDriverUpdateDisplay()
        {
            InitializeComponent();
        }
    }
}
