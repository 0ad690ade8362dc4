/*
 * Dialog view model whose Confirm and Cancel close it with a true or false result.
 */
using Caliburn.Micro;

namespace TorveZo.Hqx.Notifications.ViewModels
{
    public class ConfirmationBoxViewModel : Screen
    {
        public void Confirm()
        {
            TryCloseAsync(true);
        }

        public void Cancel()
        {
            TryCloseAsync(false);
        }
    }
}
