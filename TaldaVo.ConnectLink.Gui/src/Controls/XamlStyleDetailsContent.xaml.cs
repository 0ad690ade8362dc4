/*
 * Code-behind for a user control whose content and any behavior come entirely from its XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// XamlStyleDetailsContent.xaml 的交互逻辑
    /// </summary>
    public partial class XamlStyleDetailsContent : UserControl
    {
        public XamlStyleDetailsContent()
        {
            InitializeComponent();
        }
    }
}
