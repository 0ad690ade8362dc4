using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
	public class IgnoreCommandsTextBox : TextBox
	{
		/// <summary>
		/// Copies of the zoom gestures are kept so they can be put back after being cleared while
		/// the text box has focus.
		/// </summary>
		private static InputGestureCollection _zoomIn = null;
		private static InputGestureCollection _zoomOut = null;

		static IgnoreCommandsTextBox()
		{
			//save input gestures for the zoom in/out commands
			_zoomIn = new InputGestureCollection(CommandLibrary.ZoomIn.InputGestures);
			_zoomOut = new InputGestureCollection(CommandLibrary.ZoomOut.InputGestures);
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			//clear the zoom in/out gestures when we gain focus or else you will zoom instead of the 
			//permissible change with these gestures, typing a + or - character.
			CommandLibrary.ZoomIn.InputGestures.Clear();
			CommandLibrary.ZoomOut.InputGestures.Clear();
			base.OnGotFocus(e);
		}
		protected override void OnLostFocus(RoutedEventArgs e)
		{
			//when the focus is gone make sure we can zoom in/out with the input gestures we saved earlier.
			CommandLibrary.ZoomIn.InputGestures.AddRange(_zoomIn);
			CommandLibrary.ZoomOut.InputGestures.AddRange(_zoomOut);
			base.OnLostFocus(e);
		}

	}
}
