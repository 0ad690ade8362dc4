using Caliburn.Micro;

namespace TorveZo.Hqx.Notifications.ViewModels
{
    public class ConfirmationBoxViewModel : Screen
    {
        public void Confirm()
        {
            // true becomes the dialog result when shown as a dialog.
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
