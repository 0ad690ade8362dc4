using System;
using System.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for ContactEditorWindow.xaml
    /// </summary>
    public partial class ContactEditorWindow : Window
    {
        /// <summary>
        /// The contact lives in a static field, so every instance shares it and only one editor can
        /// be open at a time.
        /// </summary>
        public Contact EditContact { get { return mContact; } set { mContact = value; } }

        static Contact mContact;
        static bool mSaved;

        public ContactEditorWindow()
        {
            // Resetting here means a new window never returns the contact or saved flag left over
            // from the previous dialog.
            mContact = null;
            mSaved = false;
            InitializeComponent();
        }
        /// <summary>
        /// Open a window to edit or show information about the <c>EditContact</c> 
        /// </summary>
        /// <param name="owner">Window that owns this window</param>
        /// <param name="contact">Default contact.  All information will be prepopulated in window.  If null, window will be blank.</param>
        /// <returns>If edit/add confirmed, matching Contact, else null</returns>
        public static Contact ShowSelectionWindow(Window owner, Contact contact)
        {
            ContactEditorWindow win = new ContactEditorWindow() { Owner = owner, EditContact = contact ?? new Contact() };
            // Bound directly to the passed contact, so field edits change the caller's object even
            // when the dialog is cancelled; only the return value tells save from cancel.
            win.contactInfo.DataContext = win.EditContact;
            win.ShowDialog();
            // Read after ShowDialog returns, when OnClosed has already set it to null unless Save
            // was confirmed.
            return mContact;
        }
        /// <summary>
        /// Cancel editing; closing the window clears mContact
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            mSaved = false;
            Close();
        }
        /// <summary>
        /// Save changes to the EditContact (closing window causes mContact to be the EditContact)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Business contacts are checked on Company, all other types on FullName.
            if (mContact.ContactType != ContactType.Business)
            {
                if (string.IsNullOrEmpty(mContact.FullName))
                {
                    // Index 0 is "Yes": saving an empty contact goes ahead only on Yes, and any
                    // other choice keeps the window open.
                    if (Alert.ShowMessage(this, "EmptyContact", "EmptyContactMessage", new string[] { "Yes", "No" }) != 0)
                    {
                        return;
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(mContact.Company))
                {
                    if (Alert.ShowMessage(this, "EmptyCompany", "EmptyContactMessage", new string[] { "Yes", "No" }) != 0)
                    {
                        return;
                    }
                }
            }
            mSaved = true;
            Close();
        }

        /// <summary>
        /// When the window closes, if !mSaved, clear out mContact and return null
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // Closing by the title bar also lands here with mSaved false, so it counts as a
            // cancel.
            if (!mSaved)
                mContact = null;
            base.OnClosed(e);
        }
    }
}
