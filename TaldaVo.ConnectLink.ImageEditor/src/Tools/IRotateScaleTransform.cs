using System.Windows;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
	/// <summary>
	/// A tool whose visual can be moved, sized and turned back to recorded values on undo/redo.
	/// Size and offset are fractions of the displayed image.
	/// </summary>
	public interface IRotateScaleTransform
	{
		void SetTransformValues(Size size, Point offset, double angle);
	}

	/// <summary>
	/// A tool whose text can be changed back on undo/redo: removedText is taken out at offset and
	/// addedText is put in its place.
	/// </summary>
	public interface ITextChange
	{
		void AdjustText(int offset, string addedText, string removedText);
	}
}
