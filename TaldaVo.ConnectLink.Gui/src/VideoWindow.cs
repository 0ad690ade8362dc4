/*
 * A Windows Forms user control that re-raises its mouse wheel and double-click input as the WPF
 * event types MouseWheelEventArgs and MouseButtonEventArgs, through the WheelMoved and
 * DoubleClicked events. Each override first lets the base class run, then builds WPF arguments
 * against Mouse.PrimaryDevice with a timestamp of 0 and passes them to a private raiser. Dispose
 * releases the component container.
 */
using System;
using System.Windows.Input;

namespace TaldaVo.ConnectLink.Gui
{
  /// <summary>
  /// This class asks Windows Forms to create a video window.
  /// </summary>
  public class VideoWindow : System.Windows.Forms.UserControl
  {
    /// <summary>
    /// Released only when Dispose runs with disposing true; it may be null, which Dispose checks.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Constructor
    /// </summary>
    public VideoWindow()
    {
    }

    // EVENT TO NOTIFY CONTROLLERS THAT THE USER WHEELED THE MOUSE
    public event EventHandler<MouseWheelEventArgs> WheelMoved;

    protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
    {
      base.OnMouseWheel(e);

      // The wheel delta is passed through unchanged, so one standard notch of 120 arrives as 120.
      MouseWheelEventArgs mouseArgs =
        new MouseWheelEventArgs(Mouse.PrimaryDevice, 0, e.Delta);
      OnWheelMoved(mouseArgs);
    }

    private void OnWheelMoved(MouseWheelEventArgs args)
    {
      // The event is raised only when at least one handler is subscribed.
      if (WheelMoved != null)
        WheelMoved(this, args);
    }

    public event EventHandler<MouseButtonEventArgs> DoubleClicked;
    protected override void OnMouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
    {
      // translate windows buttons to XPF buttons
      MouseButton button = MouseButton.Left;
      // MouseButtons is a flags enum, so a combined value such as Left|Right, or None, matches no
      // case and keeps the Left default.
      switch (e.Button)
      {
        case System.Windows.Forms.MouseButtons.Left:
          button = MouseButton.Left;
          break;
        case System.Windows.Forms.MouseButtons.Right:
          button = MouseButton.Right;
          break;
        case System.Windows.Forms.MouseButtons.Middle:
          button = MouseButton.Middle;
          break;
        case System.Windows.Forms.MouseButtons.XButton1:
          button = MouseButton.XButton1;
          break;
        case System.Windows.Forms.MouseButtons.XButton2:
          button = MouseButton.XButton2;
          break;
      }

      base.OnMouseDoubleClick(e);
      MouseButtonEventArgs mouseArgs =
        new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, button);
      OnDoubleClicked(mouseArgs);
    }

    private void OnDoubleClicked(MouseButtonEventArgs args)
    {
      if (DoubleClicked != null)
        DoubleClicked(this, args);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // When disposing is false, the call comes from finalization and the managed container is not
      // touched.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    }

    #endregion
  }
}
