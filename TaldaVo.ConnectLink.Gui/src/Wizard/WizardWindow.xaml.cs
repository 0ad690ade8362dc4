/*
 * Code-behind for the wizard window, which turns button clicks into a bubbling
 * UserResponseIndicated routed event. Each event carries a WizardResponseEventArgs naming Back,
 * Forward, Cancel or Finish. A subscriber reacts to that event and calls SetEnabled,
 * SetFinishEnabled and SetDebugContent back to update the window. SetEnabled swaps each arrow
 * button between its normal and disabled image resources, so the artwork follows the enabled
 * state.
 */
using System.Windows;
using TaldaVo.ConnectLink.Gui.Wizard;

namespace TaldaVo.ConnectLink.Gui.Wizard
{
  /// <summary>
  /// Interaction logic for WizardWindow.xaml
  /// </summary>
  public partial class WizardWindow
  {
    /// <summary>
    /// Set by the constructor and SetButtonContent, and read by the previous and next click
    /// handlers, where both modes currently raise the same response.
    /// </summary>
    private ButtonContentDisplay m_currentDisplay;

    #region Routed Event Implementations -- Standard Boiler-Plate Code
    /// <summary>
    /// Identifies the UserResponseIndicated routed event.
    /// </summary>
    public static readonly RoutedEvent UserResponseIndicatedEvent = EventManager.RegisterRoutedEvent(
        "UserResponseIndicated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardWindow));

    /// <summary>
    /// Raises the UserResponseIndicated event on this window.
    /// </summary>
    /// <param name="response">User response.</param>
    /// <returns>Returns a RoutedEventArgs i.e WizardResponseEventArgs.</returns>
    protected RoutedEventArgs RaiseUserResponseIndicatedEvent(UserResponse response)
    {
      // Uses this window as the target, so the event starts bubbling from the window itself.
      return RaiseUserResponseIndicatedEvent(this, response);
    }

    /// <summary>
    /// Raises the UserResponseIndicated event on the given target.
    /// </summary>
    /// <param name="target">DependencyObject.</param>
    /// <param name="response">User response.</param>
    /// <returns>Returns a RoutedEventArgs i.e WizardResponseEventArgs.</returns>
    internal static RoutedEventArgs RaiseUserResponseIndicatedEvent(DependencyObject target, UserResponse response)
    {
      // With a null target nothing is raised and the method returns null.
      if (target == null)
        return null;

      WizardResponseEventArgs eventData = new WizardResponseEventArgs(response);
      // The arguments must name the routed event so that handlers registered for
      // UserResponseIndicatedEvent receive them.
      eventData.RoutedEvent = UserResponseIndicatedEvent;

      RoutedEventHelper.RaiseEvent(target, eventData);

      // Returned after raising, so a caller can inspect the same arguments, for example whether a
      // handler marked them handled.
      return eventData;
    }

    /// <summary>
    /// Occurs when the user presses one of the wizard buttons.
    /// </summary>
    public event RoutedEventHandler UserResponseIndicated
    {
      // A plain += subscription is routed through AddHandler, which registers the handler on the
      // routed event.
      add { AddHandler(UserResponseIndicatedEvent, value); }
      remove { RemoveHandler(UserResponseIndicatedEvent, value); }
    }
    #endregion

    public enum ButtonContentDisplay
    {
      YesNoCancel,
      BackForwardCancel
    }

    public enum UserResponse
    {
      Cancel,
      Back,
      Forward,
      Finish
    }

    public void SetButtonContent(ButtonContentDisplay display)
    {
      // Only BackForwardCancel loads arrow images; YesNoCancel just records the mode and leaves
      // the button content unchanged.
      if (display == ButtonContentDisplay.BackForwardCancel)
      {
        button_previous.Content = this.FindResource("backImage");
        button_next.Content = this.FindResource("forwardImage");
      }

      m_currentDisplay = display;
    }

    public WizardWindow()
    {
      InitializeComponent();
      // Runs after InitializeComponent, so the named buttons already exist.
      m_currentDisplay = ButtonContentDisplay.BackForwardCancel;
    }

    public void SetDebugContent(System.Windows.Controls.Control debugContentControl)
    {
      stepDebugContent.Content = debugContentControl;
    }

    /// <summary>
    /// Each button's enabled state and image are updated together, so a disabled button shows the
    /// disabled artwork.
    /// </summary>
    public void SetEnabled(bool backEnabled, bool forwardEnabled)
    {
      button_previous.IsEnabled = backEnabled;
      setBackButtonIcon(backEnabled);

      button_next.IsEnabled = forwardEnabled;
      setForwardButtonIcon(forwardEnabled);
    }

    private void setBackButtonIcon(bool enabled)
    {
      if (enabled)
        button_previous.Content = this.FindResource("backImage");
      else
        button_previous.Content = this.FindResource("backImage_disabled");
    }

    private void setForwardButtonIcon(bool enabled)
    {
      if (enabled)
        button_next.Content = this.FindResource("forwardImage");
      else
        button_next.Content = this.FindResource("forwardImage_disabled");
    }

    /// <summary>
    /// The Finish button is controlled separately from Back and Forward.
    /// </summary>
    public void SetFinishEnabled(bool enabled)
    {
      button_finish.IsEnabled = enabled;
    }

    private void button_previous_Click(object sender, RoutedEventArgs e)
    {
      // Both display modes raise Back.
      switch (m_currentDisplay)
      {
        case ButtonContentDisplay.BackForwardCancel:
          RaiseUserResponseIndicatedEvent(UserResponse.Back);
          break;
        case ButtonContentDisplay.YesNoCancel:
          RaiseUserResponseIndicatedEvent(UserResponse.Back);
          break;
      }
    }

    private void button_next_Click(object sender, RoutedEventArgs e)
    {
      switch (m_currentDisplay)
      {
        case ButtonContentDisplay.BackForwardCancel:
          RaiseUserResponseIndicatedEvent(UserResponse.Forward);
          break;
        case ButtonContentDisplay.YesNoCancel:
          RaiseUserResponseIndicatedEvent(UserResponse.Forward);
          break;
      }
    }

    /// <summary>
    /// Cancel and Finish raise their response regardless of the display mode.
    /// </summary>
    private void button_cancel_Click(object sender, RoutedEventArgs e)
    {
      RaiseUserResponseIndicatedEvent(UserResponse.Cancel);
    }

    private void button_finish_Click(object sender, RoutedEventArgs e)
    {
      RaiseUserResponseIndicatedEvent(UserResponse.Finish);
    }
  }
}
