/*
 * Toolbar hosted in a JobWindow: on load it takes the window's Job as its DataContext, its save
 * button delegates to that window, and its settings button opens the Preferences tab. The static
 * AddContact stores a job's customer and inspector in the SQLite contact list, matching existing
 * contacts by first and last name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.ConnectLink.Gui.Windows;
using Button = System.Windows.Controls.Button;
using TaldaVo.ConnectLink.Common.JobLocation;

namespace ConnectLink.Toolbars
{
    /// <summary>
    /// Interaction logic for JobToolbar.xaml
    /// </summary>
    public partial class JobToolbar : ToolBar
    {
        public JobToolbar()
        {
            InitializeComponent();
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Outside a JobWindow, the DataContext is left as it was.
            var jw = Window.GetWindow(this) as JobWindow;
            if (jw != null)
            {
                DataContext = jw.Job;
            }
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            var jw = Window.GetWindow(this) as JobWindow;
            if (jw == null || jw.Job == null)
            {
                return;
            }
            jw.SaveWindow();
            
        }

        private void setting_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.ShowSettingsWindow(SettingsWindow.TabItem.Preferences);
        }

        /// <summary>
        /// If a contact with this same first and last name exists, update that contact
        /// Otherwise save a new contact, if it's not null and has a first name
        /// </summary>
        /// <param name="job"></param>
        public static void AddContact(Job job)
        {
            if (job == null)
            {
                return;
            }

            // The customer is handled before the inspector, and each is skipped when null or when
            // its FirstName is null or empty.
            if (job.Customer != null && !string.IsNullOrEmpty(job.Customer.FirstName))
            {
                SaveContact(job.Customer);
            }

            if (job.Inspector != null && !string.IsNullOrEmpty(job.Inspector.FirstName))
            {
                SaveContact(job.Inspector);
            }
        }

        private static void SaveContact(Contact contact)
        {
            // Works on a fresh Contact filled by CopyValuesFrom rather than on the job's own
            // instance, so the id changes below are made on the new object.
            var newContact = new Contact();
            newContact.CopyValuesFrom(contact);
            foreach (var c in SqliteDatabaseConnection.Instance.GetAllContacts())
            {
                // Only the first stored contact with exactly the same first and last names counts.
                // If it Equals the new values, that stored contact is what gets saved. Otherwise
                // the new values take its ItemId and Address ItemId and are passed to
                // UpdateContacts before the save. With no match, the new contact goes to
                // SaveContact with its own ids.
                if (c.FirstName == newContact.FirstName && c.LastName == newContact.LastName)
                {
                    if (c.Equals(newContact))
                    {
                        newContact = c;
                        break;
                    }
                    newContact.ItemId = c.ItemId;
                    newContact.Address.ItemId = c.Address.ItemId;
                    SqliteDatabaseConnection.Instance.UpdateContacts(new System.Collections.Generic.List<Contact> { newContact });
                    break;
                }
            }
            SqliteDatabaseConnection.Instance.SaveContact(newContact);
        }

    }
}
