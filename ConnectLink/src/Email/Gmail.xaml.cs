using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Email;
using static TaldaVo.ConnectLink.Common.Utilities;

namespace ConnectLink.Email
{
    /// <summary>
    /// Gmail settings of the e-mail settings page: the address, and the Google authorization that
    /// AppLauncher holds for it.
    /// </summary>
    public partial class Gmail : UserControl
    {
        private EmailSettings _emailSettings = new EmailSettings();

        public Gmail()
        {
            InitializeComponent();
            if (SystemData != null && SystemData.EmailSettings != null && SystemData.EmailSettings.Type == EmailType.Gmail)
                _emailSettings.EmailAddress = SystemData.EmailSettings.EmailAddress;
            RootGrid.DataContext = _emailSettings;
        }

        public void SaveGmail()
        {
            _emailSettings = new EmailSettings(tbEmailAddress.Text, true);
            SystemData.EmailSettings = _emailSettings;
        }

        private void btnAuthorize_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.AuthorizeGmail();
        }

        private void btnDeauthorize_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.DeauthorizeGmail();
        }
    }
}
