using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
	/// <summary>
	/// The pen's floater content: a size slider and colour buttons for the PenToolStyle in
	/// DataContext.
	/// </summary>
	public partial class PenToolDetail : UserControl
	{
		public PenToolDetail()
		{
			InitializeComponent();
		}

		private void Color_Click(object sender, RoutedEventArgs e)
		{
			if (DataContext is PenToolStyle style && ((Button)sender).Background is SolidColorBrush brush)
				style.Color = brush.Color;
		}
	}
}
