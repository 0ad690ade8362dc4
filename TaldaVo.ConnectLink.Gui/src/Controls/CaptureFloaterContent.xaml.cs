/*
 * Code-behind for a user control that displays the text passed to its constructor.
 */
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// CaptureFloaterContent.xaml 的交互逻辑
    /// </summary>
    public partial class CaptureFloaterContent : UserControl
    {
        public CaptureFloaterContent(string text)
        {
            InitializeComponent();

            // tbText exists only after InitializeComponent, so this assignment must follow it.
            this.tbText.Text = text;
        }
    }
}
