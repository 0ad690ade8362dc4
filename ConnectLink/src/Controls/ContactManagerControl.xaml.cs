using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink.Controls
{
    /// <summary>
    /// The contact book of the contacts window: lists the contacts of the settings database and
    /// adds, edits, views and removes them (ContactEditorWindow, ContactViewerWindow).
    /// </summary>
    public partial class ContactManagerControl : UserControl
    {
        public ContactManagerControl()
        {
            InitializeComponent();
        }

        public Contact SelectedContact
        {
            get { return lvContacts.SelectedItem as Contact; }
        }

        /// <summary>
        /// Shows the tab of that name.
        /// </summary>
        public void SetTab(string selectTab)
        {
            var tab = tabs.Items.OfType<TabItem>().FirstOrDefault(t => t.Name == selectTab);
            if (tab != null)
                tabs.SelectedItem = tab;
        }

        private void ContactManagerControl_Loaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void Reload()
        {
            lvContacts.ItemsSource = SqliteDatabaseConnection.Instance.GetAllContacts().OrderBy(c => c.SortFullName).ToList();
        }

        private void ContactSelected_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedContact != null;
            e.Handled = true;
        }

        private void AddContact_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var contact = ContactEditorWindow.ShowSelectionWindow(Window.GetWindow(this), new Contact());
            if (contact == null)
                return;
            SqliteDatabaseConnection.Instance.SaveContact(contact);
            Reload();
        }

        private void EditContact_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ContactEditorWindow.ShowSelectionWindow(Window.GetWindow(this), SelectedContact) != null)
                SqliteDatabaseConnection.Instance.SaveContact(SelectedContact);
            Reload();
        }

        private void ViewContact_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ContactViewerWindow.ShowWindow(Window.GetWindow(this), SelectedContact);
        }

        private void RemoveContact_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Alert.ShowMessage(Window.GetWindow(this), "RemoveContact", LocaleSelector.GetValue("DeleteContact"), new[] { "Yes", "No" }) != 0)
                return;
            SqliteDatabaseConnection.Instance.DeleteContacts(new List<Contact> { SelectedContact });
            Reload();
        }

        private void lvContacts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectedContact != null)
                ViewContact_Executed(sender, null);
        }
    }
}
