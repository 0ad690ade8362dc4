/*
 * Code-behind for a WPF editor bound to either a Job or a Segment. On each DataContext change it
 * swaps in the matching editor template, titles and toolbar, or shows the report editor for
 * "rapidreport" segments, then syncs the inspector and the use-customer-address checkbox from the
 * model. Buttons bound to a Contact or Address open a shared "PersonFinder" context menu filled
 * from the SQLite contact list; picking an entry copies its values into the bound object in place.
 * Checkbox handlers write UseCustomerAddress back unless _useAddressSetInternal marks the change
 * as code-driven.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Mapping;
using static TaldaVo.ConnectLink.Common.Utilities;
using HorizontalAlignment=System.Windows.HorizontalAlignment;
using MenuItem=System.Windows.Controls.MenuItem;
using UserControl=System.Windows.Controls.UserControl;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    public partial class JobPageEditor : UserControl
    {
        /// <summary>
        /// Shared menu item bound to the AddContact command; SetupAndShowContextMenu resets its
        /// Header and CommandParameter on every opening so they match the clicked button.
        /// </summary>
        private readonly MenuItem _contactManager = new MenuItem();
        /// <summary>
        /// True only while CheckUseCustomerAddress sets the checkbox from the model, so the
        /// Checked/Unchecked handlers skip writing back.
        /// </summary>
        private bool _useAddressSetInternal;

        public JobPageEditor()
        {
            InitializeComponent();

            // SmControl's handler fires when this handler assigns it a Location.Map, which
            // refreshes the map's location string.
            DataContextChanged += JobPageEditor_DataContextChanged;
            SmControl.DataContextChanged += smControl_DataContextChanged;
            _contactManager.Command = CommandLibrary.AddContact;
            InspectionLocationEditor.ControlTextChanged += inspectionLocationEditor_ControlTextChanged;
        }

        /// <summary>
        /// Only a Job or Segment DataContext supplies an inspector; any other DataContext returns
        /// at once.
        /// </summary>
        private void CheckDefaultInspector()
        {
            Contact inspector;

            if (DataContext is Job)
            {
                var current = (Job) DataContext;
                inspector = current.Inspector;
            }
            else if (DataContext is Segment)
            {
                var current = (Segment) DataContext;
                inspector = current.Inspector;
            }
            else
            {
                return;
            }

            // A blank inspector is not compared against the stored contacts.
            if (inspector.EqualsEmpty()) return;

            // Make a copy of the inspector without the unique id.
            var temp = new Contact();
            temp.CopyValuesFrom(inspector);

            // Get all contacts.
            var contacts = SqliteDatabaseConnection.Instance.GetAllContacts();

            foreach (var contact in contacts)
            {
                if (contact.FirstName != temp.FirstName) continue;
                if (contact.LastName != temp.LastName) continue;
                if (!contact.Equals(temp)) continue;
                // A match needs equal first and last names, value equality with the id-less copy,
                // and a UniqueId equal to the preferred default user's Guid.
                if (contact.UniqueId != SystemData.Preferences.DefaultUserGuid) continue;

                // The current default inspector is already on file.
                return;
            }
        }

        private void CheckUseCustomerAddress()
        {
            if (DataContext is Job)
            {
                var current = (Job) DataContext;

                // Setting IsChecked below raises the checkbox events. The flag makes
                // UseCustomerAddress_Unchecked return early, so a model that is already unchecked
                // is not written back and its Location is not reset to a new Address.
                _useAddressSetInternal = true;

                if (current.UseCustomerAddress)
                {
                    UseCustomerAddress.IsChecked = true;
                    InspectionLocationEditor.IsEnabled = false;
                    JobSiteAddressButton.IsEnabled = false;
                }
                else
                {
                    UseCustomerAddress.IsChecked = false;
                    InspectionLocationEditor.IsEnabled = true;
                    JobSiteAddressButton.IsEnabled = true;
                }

                _useAddressSetInternal = false;
            }
            else if (DataContext is Segment)
            {
                var current = (Segment) DataContext;

                _useAddressSetInternal = true;

                if (current.UseCustomerAddress)
                {
                    UseCustomerAddress.IsChecked = true;
                    InspectionLocationEditor.IsEnabled = false;
                    JobSiteAddressButton.IsEnabled = false;
                }
                else
                {
                    UseCustomerAddress.IsChecked = false;
                    InspectionLocationEditor.IsEnabled = true;
                    JobSiteAddressButton.IsEnabled = true;
                }

                _useAddressSetInternal = false;
            }
        }

        /// <summary>
        /// obj is the clicked button; its DataContext must be a Contact or an Address, or no menu
        /// opens.
        /// </summary>
        private void SetupAndShowContextMenu(FrameworkElement obj)
        {
            if (obj == null) return;
            
            var ciq = obj.DataContext as Contact;
            var victim = obj.DataContext as Address;
            if (ciq == null && victim == null) return;

            // The "PersonFinder" menu is one shared resource, so its Name, Tag and Items are
            // overwritten on each call; ContextMenu_Click reads the Name and Tag back.
            var contextMenu = FindResource("PersonFinder") as ContextMenu;

            if (contextMenu == null) return;

            switch (obj.Name)
            {
                case "BtnInspector":
                    contextMenu.Name = "Inspector";
                    _contactManager.Header = LocaleSelector.Instance.Strings["AddInspector"];
                    break;
                case "BtnCustomer":
                    contextMenu.Name = "Customer";
                    _contactManager.Header = LocaleSelector.Instance.Strings["AddCustomer"];
                    break;
                default:
                    contextMenu.Name = "Address";
                    _contactManager.Header = LocaleSelector.Instance.Strings["AddContact"];
                    break;
            }

            contextMenu.PlacementTarget = obj;
            // Entries from the previous opening are discarded before refilling.
            contextMenu.Items.Clear();

            // The menu's Tag keeps the button's bound Contact so a chosen entry can be copied into
            // it.
            if (ciq != null) // This is a contact.
            {
                contextMenu.Tag = ciq;
                _contactManager.CommandParameter = ciq;

                var contacts = SqliteDatabaseConnection.Instance.GetAllContacts();

                // Sorted by FullName, but shown by SortFullName; contacts with an empty
                // SortFullName are skipped.
                contacts = contacts.OrderBy(i => i.FullName).ToList();

                foreach (var contact in contacts)
                {
                    if (string.IsNullOrEmpty(contact.SortFullName)) continue;

                    // Inspector buttons list only Inspector contacts, and customer buttons list
                    // every other type. A Contact-bound button with any other name adds nothing,
                    // so the menu stays closed.
                    switch (obj.Name)
                    {
                        case "BtnInspector" when (contact.ContactType == ContactType.Inspector):
                            contextMenu.Items.Add(new MenuItem() {Header = contact.SortFullName, Tag = contact});
                            break;
                        case "BtnCustomer" when (contact.ContactType != ContactType.Inspector):
                            contextMenu.Items.Add(new MenuItem() {Header = contact.SortFullName, Tag = contact});
                            break;
                    }
                }
            }
            else
            {
                contextMenu.Tag = victim;
                _contactManager.CommandParameter = victim;

                var contacts = SqliteDatabaseConnection.Instance.GetAllContacts();
                var addresses = new List<Address>();

                // Gathers each contact's primary, billing, business and other addresses into one
                // list, adding an address only if no Equals-equal one is already there.
                foreach (var contact in contacts)
                {
                    if (!contact.Address.IsNullOrEmpty() && !addresses.Where(i => i.Equals(contact.Address)).ToList().Any())
                    {
                        addresses.Add(contact.Address);
                    }

                    if (!contact.BillingAddress.IsNullOrEmpty() && !addresses.Where(i => i.Equals(contact.BillingAddress)).ToList().Any())
                    {
                        addresses.Add(contact.BillingAddress);
                    }

                    if (!contact.BusinessAddress.IsNullOrEmpty() && !addresses.Where(i => i.Equals(contact.BusinessAddress)).ToList().Any())
                    {
                        addresses.Add(contact.BusinessAddress);
                    }

                    if (!contact.OtherAddress.IsNullOrEmpty() && !addresses.Where(i => i.Equals(contact.OtherAddress)).ToList().Any())
                    {
                        addresses.Add(contact.OtherAddress);
                    }
                }

                // Ordered by State, then Street.
                var sortedAddresses = addresses.OrderBy(i => i.State).ThenBy(i => i.Street).ToList();

                foreach (var address in sortedAddresses)
                {
                    // Do not add empty addresses.
                    if (address.State.Length > 0 || address.Street.Length > 0)
                    {
                        // Normalize the name of the address
                        var name = address.Street;

                        var lines = Regex.Split(name, "\r\n");

                        if (lines.Any())
                        {
                            // Only the first CRLF-separated line of Street is shown. With State ""
                            // and Street "12 Main St", "" + " - 12 Main St " trims to "12 Main St
                            // ", because TrimStart drops the leading spaces and hyphens.
                            var display = $"{address.State} - {lines[0]} ";

                            display = display.TrimStart(new []{' ', '-'});

                            contextMenu.Items.Add(new MenuItem() {Header = display, Tag = address});
                        }
                    }
                }
            }

            // The menu only opens when at least one entry was added.
            if (contextMenu.Items.Count > 0)
            {
                contextMenu.IsOpen = true;
            }
        }

        private void JobPageEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility is reset on every change, because the rapidreport branch hides the tab
            // control and a later change must show it again.
            MainTabControl.Visibility = Visibility.Visible;
            ReportEditor.Visibility = Visibility.Collapsed;

            if (e.NewValue is Job)
            {
                // XAML For Main Job Edit.
                JobDataEditor.Content = FindResource("JobEditor");

                DataInfoTitle.Text = LocaleSelector.GetValue("JobInformation");
                CustomerInfoTitle.Text = LocaleSelector.GetValue("JobCustomerInfo");
                InspectorInfoTitle.Text = LocaleSelector.GetValue("JobInspectorInfo");

                SessionInfoToolBar.Visibility = Visibility.Collapsed;
                JobSubToolBar.Visibility = Visibility.Visible;
                // This hands the location's StaticMap to SmControl, which triggers
                // smControl_DataContextChanged.
                SmControl.DataContext = ((Job) e.NewValue).Location.Map;
            }
            else if (e.NewValue is Segment)
            {
                // Matched case-insensitively. This branch leaves JobDataEditor.Content, the titles
                // and SmControl's DataContext as they were.
                if (((Segment) e.NewValue).SegmentSource.ToLowerInvariant() == "rapidreport")
                {
                    SessionInfoToolBar.Visibility = Visibility.Collapsed;
                    JobSubToolBar.Visibility = Visibility.Collapsed;

                    MainTabControl.Visibility = Visibility.Collapsed;
                    ReportEditor.Visibility = Visibility.Visible;
                }
                else
                {
                    // XAML For Main Segment Edit.
                    JobDataEditor.Content = FindResource("SegmentEditor");

                    DataInfoTitle.Text = LocaleSelector.GetValue("SessionInformation");
                    CustomerInfoTitle.Text = LocaleSelector.GetValue("SessionCustomerInfo");
                    InspectorInfoTitle.Text = LocaleSelector.GetValue("SessionInspectorInfo");

                    SessionInfoToolBar.Visibility = Visibility.Visible;
                    JobSubToolBar.Visibility = Visibility.Collapsed;
                    SmControl.DataContext = ((Segment) e.NewValue).Location.Map;
                }
            }
            else
            {
                JobDataEditor.Content = null;

                // Neither a Job nor a Segment: the editor is emptied and the titles show "?".
                DataInfoTitle.Text = "?";
                CustomerInfoTitle.Text = "?";
                InspectorInfoTitle.Text = "?";
            }

            // Both checks read the new DataContext, so they run after the branches above.
            CheckDefaultInspector();
            CheckUseCustomerAddress();
        }

        private void FindContactClick(object sender, RoutedEventArgs e)
        {
            SetupAndShowContextMenu(sender as FrameworkElement);
        }

        /// <summary>
        /// sender is the shared context menu and e.Source is the clicked item, whose Tag holds the
        /// Contact or Address added by SetupAndShowContextMenu.
        /// </summary>
        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            var menu = sender as ContextMenu;
            if (menu == null) return;

            var menuItem = e.Source as MenuItem;
            if (menuItem == null) return;

            // menu.Tag is the button's bound object, so CopyValuesFrom updates that object in
            // place instead of replacing it.
            if (menu.Tag is Contact)
            {
                if (menuItem.Tag is Contact)
                {
                    ((Contact) menu.Tag).CopyValuesFrom((Contact) menuItem.Tag);

                    var fe = (FrameworkElement) sender;

                    // "Inspector" is the Name that SetupAndShowContextMenu gives the menu when it
                    // was opened from BtnInspector.
                    if (fe.Name == "Inspector")
                    {
                        CheckDefaultInspector();
                        return;
                    }
                }
            }
            else if (menu.Tag is Address)
            {
                if (menuItem.Tag is Address)
                {
                    ((Address) menu.Tag).CopyValuesFrom((Address) menuItem.Tag);
                }
            }
        }

        private void UseCustomerAddress_Checked(object sender, RoutedEventArgs e)
        {
            // Skipped while CheckUseCustomerAddress is setting the checkbox from the model.
            if (_useAddressSetInternal) return;

            // With the customer address in use, the site address cannot be edited.
            InspectionLocationEditor.IsEnabled = false;
            JobSiteAddressButton.IsEnabled = false;

            if (DataContext is Job)
            {
                var current = (Job) DataContext;
                current.UseCustomerAddress = true;
            }
            else if (DataContext is Segment)
            {
                var current = (Segment) DataContext;
                current.UseCustomerAddress = true;
            }
        }

        private void UseCustomerAddress_Unchecked(object sender, RoutedEventArgs e)
        {
            // Skipped for code-driven changes, which would otherwise wipe the model's Location
            // below.
            if (_useAddressSetInternal) return;

            InspectionLocationEditor.IsEnabled = true;
            JobSiteAddressButton.IsEnabled = true;

            // Unchecking discards the current location by assigning a fresh Address, so the user
            // starts the site address from empty.
            if (DataContext is Job)
            {
                ((Job) DataContext).UseCustomerAddress = false;
                ((Job) DataContext).Location = new Address();
            }
            else if (DataContext is Segment)
            {
                ((Segment) DataContext).UseCustomerAddress = false;
                ((Segment) DataContext).Location = new Address();
            }
        }

        private void inspectionLocationEditor_ControlTextChanged(object sender, RoutedEventArgs e)
        {
            // Keeps the map location string in step with the edited address text, using the
            // Address's ToString().
            if (!(sender is AddressEditor)) { return; }
            
            if (((AddressEditor) sender).DataContext is Address data)
            {
                data.Map.Location = ((AddressEditor) sender).DataContext.ToString();
            }
        }

        private void smControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The map location is only refreshed for a StaticMap that has ShowMap set.
            if (!(e.NewValue is StaticMap)) { return; }
            if (!((StaticMap) e.NewValue).ShowMap) { return; }

            // A Job is tried first; a Job with a null Location fails the Segment test below and
            // returns without a change.
            if (DataContext is Job current && current.Location != null)
            {
                current.Location.Map.Location = current.Location.ToString();
                return;
            }

            if (!(DataContext is Segment segment) || segment.Location == null) { return; }
            segment.Location.Map.Location = segment.Location.ToString();
        }
    }
}
