/*
 * Edits import and auto-save preferences bound to the shared Utilities.SystemData.Preferences:
 * import prompting, renaming of jobs and media, the rename pattern, auto-save and the default
 * workspace. The rename pattern is one string. The named radio buttons store their Tag in it,
 * while the custom radio leaves it to tbCustom, whose typing and pasting are filtered through
 * Utilities.IsTextAllowed. SetRadios maps the stored string back to a checked radio, and any value
 * it does not recognise is shown as custom text. SaveState snapshots the persisted preferences,
 * and CancelChanges copies selected fields back from that snapshot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Database;

namespace ConnectLink.ProgramSettings
{
    /// <summary>
    /// Interaction logic for ImportSettings.xaml
    /// </summary>
    public partial class ImportSettings : UserControl
    {
        /// <summary>
        /// Written by SaveState; while it is null, CancelChanges does nothing.
        /// </summary>
        private UserPreferences m_savedPreferences;

        public ImportSettings()
        {
            InitializeComponent();
            if (Utilities.SystemData == null || AppLauncher.Instance == null)
                return;

            DataContext = Utilities.SystemData.Preferences;
            SetRadios();
            cbDefaultWorkspace.ItemsSource = AppLauncher.Instance.WorkSpaceHelper.Workspaces;
            cbDefaultWorkspace.DataContext = AppLauncher.Instance.WorkSpaceHelper;
            // Fixed list of choices offered for the auto-save interval.
            cbSaveTime.ItemsSource = new [] { 5, 15, 30, 60 };
            // ComboBox has no TextChanged event, so a property descriptor watches its Text
            // property and calls OnSizeTextInput on every change.
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ComboBox.TextProperty, typeof(ComboBox)).AddValueChanged(cbDefaultWorkspace, OnSizeTextInput);
        }

        public void SetDefaults()
        {
            Utilities.SystemData.Preferences.PromptImportJobs = true;
            Utilities.SystemData.Preferences.RenameImportJobs = false;
            Utilities.SystemData.Preferences.RenameImportMedia = false;
            Utilities.SystemData.Preferences.RenameImportString = "field_datetime";
            // The radios are not bound to the pattern string, so they must be set again by hand;
            // here the date-time radio ends up checked.
            SetRadios();
        }

        public void CancelChanges()
        {
            if (m_savedPreferences == null)
                return;

            Utilities.SystemData.Preferences.PromptImportJobs = m_savedPreferences.PromptImportJobs;
            Utilities.SystemData.Preferences.RenameImportJobs = m_savedPreferences.RenameImportJobs;
            Utilities.SystemData.Preferences.RenameImportMedia = m_savedPreferences.RenameImportMedia;
            Utilities.SystemData.Preferences.AutoSaveTime = m_savedPreferences.AutoSaveTime;
            Utilities.SystemData.Preferences.AutostartSquid = m_savedPreferences.AutostartSquid;
            Utilities.SystemData.Preferences.RenameImportString = m_savedPreferences.RenameImportString;
            Utilities.SystemData.Preferences.AutoSaveJob = m_savedPreferences.AutoSaveJob;
        }

        public void SaveState()
        {
            m_savedPreferences = SqliteDatabaseConnection.Instance.GetApplicationSettings<UserPreferences>();
        }

        private void SetRadios()
        {
            // For example, "field_customer" checks rbCustomer, while a value such as "job_x"
            // checks rbCustom and copies the text into tbCustom.
            switch (Utilities.SystemData.Preferences.RenameImportString)
            {
                case "field_datetime":
                    rbDateTime.IsChecked = true;
                    break;
                case "field_customer":
                    rbCustomer.IsChecked = true;
                    break;
                case "field_address":
                    rbAddress.IsChecked = true;
                    break;
                case "field_equipment":
                    rbEquipment.IsChecked = true;
                    break;
                default:
                    rbCustom.IsChecked = true;
                    tbCustom.Text = Utilities.SystemData.Preferences.RenameImportString;
                    break;
            }
        }

        private void OnSizeTextInput(object sender, EventArgs args)
        {
            // When the text is emptied and workspaces exist, the first workspace is selected, so
            // the box stays blank only when the list is empty.
            if (string.IsNullOrEmpty(cbDefaultWorkspace.Text) && AppLauncher.Instance.WorkSpaceHelper.Workspaces.Count > 0)
            {
                cbDefaultWorkspace.SelectedItem = AppLauncher.Instance.WorkSpaceHelper.Workspaces[0];
            }
        }

        private void ImportType_OnChecked(object sender, RoutedEventArgs e)
        {
            // The custom radio is skipped: its value comes from tbCustom text changes, so checking
            // it alone leaves the stored pattern unchanged.
            if (((RadioButton) sender).Name != "rbCustom")
                Utilities.SystemData.Preferences.RenameImportString = ((RadioButton) sender).Tag.ToString();
        }

        private void TbCustom_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops typed text that IsTextAllowed rejects.
            e.Handled = !Utilities.IsTextAllowed(e.Text);
        }

        private void TbCustom_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text is ignored, so clearing the box keeps the previous pattern instead of
            // storing an empty one.
            if (!string.IsNullOrEmpty(tbCustom.Text))
                Utilities.SystemData.Preferences.RenameImportString = tbCustom.Text;
        }

        //Use the DataObject.Pasting Handler 
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Non-text pastes are always cancelled; text pastes are cancelled when IsTextAllowed
            // rejects the whole pasted string.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!Utilities.IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
    }
}
