/*
 * Message dialog view model that shows a text and raises change notification when the text is
 * replaced.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;

namespace TorveZo.Hqx.Notifications.ViewModels
{
    [Export(typeof(MessageBoxViewModel))]
    public class MessageBoxViewModel : Screen
    {
        private string _messageText;

        public string MessageText
        {
            get { return _messageText; }
            set
            {
                _messageText = value;
                NotifyOfPropertyChange("MessageText");
            }
        }

        /// <summary>
        /// MEF must supply a string export to satisfy this constructor parameter.
        /// </summary>
        [ImportingConstructor]
        public MessageBoxViewModel(string message)
        {
            // Setting the field directly skips change notification during construction.
            _messageText = message;
        }

        public void CloseWindow()
        {
            TryCloseAsync();
        }
    }
}
