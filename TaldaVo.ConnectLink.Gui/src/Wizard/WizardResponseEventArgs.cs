/*
 * Routed event data carrying the wizard button response, set once at construction.
 */
using System.Windows;

namespace TaldaVo.ConnectLink.Gui.Wizard
{
  public class WizardResponseEventArgs : RoutedEventArgs
  {
    public WizardResponseEventArgs(WizardWindow.UserResponse response)
    {
      Response = response;
    }

    public WizardWindow.UserResponse Response { get; private set; }
  }
}
