using System.Windows.Controls;
namespace ConnectLink.Controls
{
    public partial class LockerItemDetails : UserControl
    {
        public LockerItemDetails()
        {
            InitializeComponent();
        }

        #region event handler for link control
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Windows.Documents.Hyperlink link = sender as System.Windows.Documents.Hyperlink;
            // Links with no NavigateUri open nothing, but the event is still marked handled below.
            if (link != null && link.NavigateUri != null)
            {
                string text = link.NavigateUri.ToString();
                // A link whose address contains '@' is taken as an e-mail address and given a
                // mailto prefix so the shell opens a mail client rather than a browser.
                if (text.IndexOf('@') >= 0)
                    text = "mailto: " + text;
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(text));
                }
                catch (System.Exception)
                {
                    // Ignore any errors in trying to process the uri
                }
            }
            // Mark this event as handled so it is not passed to outer windows
            e.Handled = true;
        }
        #endregion
    }
}
