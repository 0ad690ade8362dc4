/*
 * Shows a license agreement by reading an RTF file from a fixed local path into the control's rich
 * text box once the control has loaded, and exposes a Next event for whoever hosts the display.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace HQTools.Displays
{
    /// <summary>
    /// Interaction logic for LicenseAgreementDisplay.xaml
    /// </summary>
    public partial class LicenseAgreementDisplay : UserControl
    {
        #region Events

        public virtual event EventHandler<EventArgs> Next;

        #endregion // Events

        #region Constructors

        public LicenseAgreementDisplay()
        {
            InitializeComponent();
        }

        #endregion // Constructors

        #region Private Methods

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // FileMode.Open needs the file to already exist, so a missing file throws here, inside
            // the Loaded handler.
            FileStream licenseFile = new FileStream(@"C:\Perforce\PC_Software\Shared_Dev\Installers\Install_SyviVex\Install_SyviVex\hq_license.rtf", FileMode.Open, FileAccess.Read);
            // The range spans the whole document, so loading into it replaces any existing content
            // instead of appending.
            TextRange licenseText = new TextRange(this.txtLicense.Document.ContentStart, this.txtLicense.Document.ContentEnd);
            licenseText.Load(licenseFile, System.Windows.DataFormats.Rtf);
        }

        private void button_startover_Click(object sender, RoutedEventArgs e)
        {

        }

        private void button_next_Click(object sender, RoutedEventArgs e)
        {

        }
                
        #endregion
    }
}
