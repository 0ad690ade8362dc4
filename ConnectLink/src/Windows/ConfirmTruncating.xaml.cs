using System.Collections.Generic;
using System.Windows;

namespace ConnectLink.Windows
{
    /// <summary>
    /// This window tells the user that the sonde serial number being added is already > 9 digits and cannot be uploaded to GALBERIX (new rule - as of 2012-07-31)
    /// The user is given the chance to cancel or proceed with the upload. If we proceed, the values are truncated from the left to 9.
    /// </summary>
    public partial class ConfirmTruncating : Window
    {
        List<string> m_fields;

        public ConfirmTruncating(List<string> fields)
        {
            // A copy is taken, so later changes to the caller's list do not affect the text shown.
            m_fields = new List<string>(fields);
            InitializeComponent();
        }
        private void Window_Initialized(object sender, System.EventArgs e)
        {
            // Each field goes on its own line, in list order.
            foreach (string field in m_fields)
                FieldsText.Text += field + System.Environment.NewLine;
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // Cancelling also cancels the upload job; Continue only closes and lets the upload go
            // on.
            ConnectLink.Controls.GalberixUploadDetails.CancelJob();
        }
        private void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
