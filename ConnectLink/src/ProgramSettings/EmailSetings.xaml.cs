/*
 * Settings page that lets the user choose a mail type and edit it in a matching editor that is
 * hosted in cpSettings. Checking a radio button builds a new editor for that type. When the page
 * is hidden, the checked editor's settings are saved, unless CancelChanges ran just before and
 * restored the snapshot taken by SaveState.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ConnectLink.Email;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Email;

namespace ConnectLink.ProgramSettings
{
    /// <summary>
    /// Interaction logic for EmailSetings.xaml
    /// </summary>
    internal partial class EmailSetings : UserControl
    {
        #region EmailSettings Dialog Declarations
        private EmailSettings m_savedEmail;
        private Gmail m_gmail;
        private PopEmail m_popMail;
        private DefaultEmail m_defaultMail;
        /// <summary>
        /// Set by CancelChanges so the next hide skips saving once; cleared again on that hide.
        /// </summary>
        private bool m_cancel;
        #endregion
        #region EmailSettings Dialog Constructor
        public EmailSetings()
        {
            InitializeComponent();

            if (Utilities.SystemData == null)
                return;

            m_cancel = false;
            DataContext = Utilities.SystemData.EmailSettings;
        }
        #endregion

        #region EmailSettings Dialog Methods

        /// <summary>
        /// Restores the snapshot and rebuilds the editor. Every radio button is cleared first,
        /// because WPF raises Checked only when the value changes, so re-checking an already
        /// checked button would not build a new editor.
        /// </summary>
        public void CancelChanges()
        {
            if(m_savedEmail != null)
            {
                m_cancel = true;
                Utilities.SystemData.EmailSettings = m_savedEmail;
                rbGmail.IsChecked = false;
                rbDefault.IsChecked = false;
                rbPop.IsChecked = false;
                SetRadioButtons();
            }
        }
       
        public void SaveState()
        {
            m_savedEmail = SqliteDatabaseConnection.Instance.GetApplicationSettings<EmailSettings>();
        }

        /// <summary>
        /// Saves only the editor that belongs to the checked button, and only if that editor has
        /// been built.
        /// </summary>
        public void SaveEmail()
        {
            if (rbPop.IsChecked == true && m_popMail != null )
            {
                m_popMail.SaveSmtpMail();
            }
            else if (rbGmail.IsChecked == true && m_gmail != null )
            {
                m_gmail.SaveGmail();
            }
            else if (rbDefault.IsChecked == true && m_defaultMail != null)
            {
                m_defaultMail.SaveDefaultMail();
            }
        }
        #endregion

        #region EmailSettings Dialog Event Handlers
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           SetRadioButtons();
        }

        /// <summary>
        /// Every Checked event builds a new editor, so edits made in an earlier editor of the same
        /// type are dropped.
        /// </summary>
        private void rbDefault_Checked(object sender, RoutedEventArgs e)
        {
            m_defaultMail = new DefaultEmail();
            cpSettings.Content = m_defaultMail;
            cpInfo.Content = FindResource("emailContent");
        }

        private void rbPop_Checked(object sender, RoutedEventArgs e)
        {
            m_popMail = new PopEmail();
            cpSettings.Content = m_popMail;
            cpInfo.Content = FindResource("popContent");
        }

        private void rbGmail_Checked(object sender, RoutedEventArgs e)
        {
            m_gmail = new Gmail();
            cpSettings.Content = m_gmail;
            cpInfo.Content = FindResource("gmailContent");
        }

        /// <summary>
        /// Saves only when the page goes from visible to hidden; a change to visible returns at
        /// once.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
                return;

            if (m_cancel)
                m_cancel = false;
            else
                SaveEmail();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var hyperlink = sender as Hyperlink;
            if (hyperlink != null)
            {
                Process.Start(hyperlink.NavigateUri.ToString());
            }
        }
        #endregion
        #region EmaliSettings Private Methods
        /// <summary>
        /// Checks the radio button for the stored mail type, which raises its Checked handler and
        /// loads the matching editor. EmailType.Pop1 selects rbPop.
        /// </summary>
        private void SetRadioButtons()
        {
            if (Utilities.SystemData == null)
                return;
            if (Utilities.SystemData.EmailSettings.Type == EmailType.Gmail)
                rbGmail.IsChecked = true;
            if (Utilities.SystemData.EmailSettings.Type == EmailType.Default)
                rbDefault.IsChecked = true;
            if (Utilities.SystemData.EmailSettings.Type == EmailType.Pop1)
                rbPop.IsChecked = true;
        }
        #endregion
    }
}
