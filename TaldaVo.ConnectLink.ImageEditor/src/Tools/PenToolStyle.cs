using System.ComponentModel;
using System.Windows.Ink;
using System.Windows.Media;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
	/// <summary>
	/// Pen colour and size shared by the pen's floater (PenToolDetail) and its ink canvas
	/// (PenVisual), which draws new strokes with DrawingAttributes.
	/// </summary>
	public class PenToolStyle : INotifyPropertyChanged
	{
		private readonly DrawingAttributes mDrawingAttributes = new DrawingAttributes
		{
			Color = Colors.Red,
			Width = 4,
			Height = 4,
			FitToCurve = true
		};

		public DrawingAttributes DrawingAttributes
		{
			get { return mDrawingAttributes; }
		}

		public Color Color
		{
			get { return mDrawingAttributes.Color; }
			set
			{
				mDrawingAttributes.Color = value;
				OnPropertyChanged("Color");
			}
		}

		public double Size
		{
			get { return mDrawingAttributes.Width; }
			set
			{
				mDrawingAttributes.Width = value;
				mDrawingAttributes.Height = value;
				OnPropertyChanged("Size");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
