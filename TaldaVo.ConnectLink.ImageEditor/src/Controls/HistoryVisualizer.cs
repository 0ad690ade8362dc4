using System.Windows.Controls;
using System.Windows.Data;

namespace TaldaVo.ConnectLink.ImageEditor.Controls
{
	/// <summary>
	/// Lists the history items held in its DataContext (the History window's undo or redo list).
	/// </summary>
	public class HistoryVisualizer : ListBox
	{
		public HistoryVisualizer()
		{
			SetBinding(ItemsSourceProperty, new Binding());
		}
	}
}
