/*
 * A WPF user control for editing the Contact set as its DataContext. On construction it loads
 * every contact from the SQLite database into an autocomplete list on the first-name box, and
 * picking an entry copies that contact's values into the bound Contact. An address-type combo box
 * chooses which of the contact's addresses the nested AddressEditor shows, and keeps the
 * default-address check box in step with it. The ShowOnlyGalberixProperties dependency property
 * hides the web and home fields and passes the same flag on to the AddressEditor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Gui.Controls
{
	/// <summary>
	/// Interaction logic for ContactEditor.xaml
	/// </summary>
	public partial class ContactEditor : UserControl
	{
		#region Fields
		/// <summary>
		/// Defaults to false, and every change runs ShowOnlyGalberixPropertiesChanged.
		/// </summary>
		public static readonly DependencyProperty ShowOnlyGalberixPropertiesProperty = DependencyProperty.Register(
			"ShowOnlyGalberixProperties",
			typeof(bool),
			typeof(ContactEditor),
			new UIPropertyMetadata(false, ShowOnlyGalberixPropertiesChanged));
		#endregion

		#region Constructor
		public ContactEditor()
		{
			this.InitializeComponent();

			// Any exception while loading or building the list is swallowed. In that case AddList
			// and the handler hookup are skipped, so the editor still appears but has no
			// autocomplete.
			try
			{
				var autoCompleteList = new System.Collections.ObjectModel.ObservableCollection<AutoCompleteEntry>();

				var resultsTask = new System.Collections.ObjectModel.ObservableCollection<Contact>(SqliteDatabaseConnection.Instance.GetAllContacts());

			
				foreach (var contact in resultsTask)
				{
					// Display text example: full name "Ann Lee" and street "Main St 5" give "Ann
					// Lee <Main St 5>". With an empty name the brackets are trimmed off, leaving
					// "Main St 5". With an empty street the final Trim drops the trailing space.
					string address = contact.SelectedAddress.Street;
					address = address.Trim();
					if (!string.IsNullOrEmpty(address))
					{
						address = string.Format("<{0}>", address);
					}

					string name = contact.FullName;

					if (string.IsNullOrEmpty(name))
					{
						address = address.Trim(new char[] { '<', '>',' ' });
					}
					string entryString = string.Format("{0} {1}", name, address).Trim();
					//only add unique entries
					if (!autoCompleteList.Where(i => i.DisplayName == entryString).ToList().Any())
					{
						// The entry can be matched by any of the four address streets, the names
						// or the company, and it returns the whole contact.
						var newEntry = new AutoCompleteEntry(new List<string>() {
							contact.Address.Street,
							contact.BusinessAddress.Street,
							contact.BillingAddress.Street,
							contact.OtherAddress.Street,
							contact.FirstName,
							contact.LastName,
							contact.Company,
							contact.FullName
						}, contact, entryString, contact.FirstName);

						autoCompleteList.Add(newEntry);
					}
				}

				this.TbFirstName.AddList(autoCompleteList);

				this.TbFirstName.comboBox.SelectionChanged += comboBox_SelectionChanged;
			}
			catch { }
		}
		#endregion

		#region Static Methods
		/// <summary>
		/// Static callback for every change of the dependency property. It ignores senders that are
		/// not ContactEditor instances.
		/// </summary>
		static void ShowOnlyGalberixPropertiesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var editor = sender as ContactEditor;

			if (editor == null)
				return;

			if (editor.ShowOnlyGalberixProperties)
			{
				editor.AddressEditor.ShowOnlyGalberixProperties = true;
				editor.WebLabel.Visibility = Visibility.Collapsed;
				editor.WebTextBox.Visibility = Visibility.Collapsed;
				editor.HomeLabel.Visibility = Visibility.Collapsed;
				editor.HomeTextBox.Visibility = Visibility.Collapsed;
			}
			else
			{
				editor.AddressEditor.ShowOnlyGalberixProperties = false;
				editor.WebLabel.Visibility = Visibility.Visible;
				editor.WebTextBox.Visibility = Visibility.Visible;
				editor.HomeLabel.Visibility = Visibility.Visible;
				editor.HomeTextBox.Visibility = Visibility.Visible;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Copies the chosen contact's values into the existing bound object rather than swapping
		/// the DataContext, so bindings to that object remain in place.
		/// </summary>
		private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.TbFirstName.SelectedEntry == null || this.TbFirstName.SelectedEntry.ReturnObject == null)
				return;

			if (!(this.TbFirstName.SelectedEntry.ReturnObject is Contact))
				return;

			var contact = (Contact)this.TbFirstName.SelectedEntry.ReturnObject;

			
			var viewModel = this.DataContext as Contact;
			if (viewModel == null)
				return;

			viewModel.CopyValuesFrom(contact);
		}


		/// <summary>
		/// Address types outside the four handled cases leave AddressEditor's DataContext as it
		/// was, but still update the default check box.
		/// </summary>
		private void cbAddressType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count <= 0)
				return;
		
			if (!(e.AddedItems[0] is AddressType))
				return;

			var addressType = (AddressType)e.AddedItems[0];

			var viewModel = this.DataContext as Contact;
			if (viewModel == null)
				return;

			switch (addressType)
			{
				case AddressType.Home:
					this.AddressEditor.DataContext = viewModel.Address;
					break;
				case AddressType.Business:
					this.AddressEditor.DataContext = viewModel.BusinessAddress;
					break;
				case AddressType.Billing:
					this.AddressEditor.DataContext = viewModel.BillingAddress;
					break;
				case AddressType.Other:
					this.AddressEditor.DataContext = viewModel.OtherAddress;
					break;
			}

			// Setting this to true raises cbAddressDefault_Checked. Since DefaultAddress already
			// matches, that handler writes nothing.
			this.CbAddressDefault.IsChecked = (viewModel.DefaultAddress == addressType);
		}


		private void cbAddressDefault_Checked(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as Contact;
			if (vm == null)
				return;
			
			if (this.CbAddressType.SelectedItem is AddressType)
			{
				// The comparison skips a redundant write when the check was set by
				// cbAddressType_SelectionChanged rather than by the user.
				if (vm.DefaultAddress != (AddressType)this.CbAddressType.SelectedItem)
					vm.DefaultAddress = (AddressType)this.CbAddressType.SelectedItem;
			}
		}


		private void cbAddressType_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A null selection raises SelectionChanged with no added items, which returns early,
			// so AddressEditor is cleared here until an address type is picked again.
			this.CbAddressType.SelectedItem = null;
			this.AddressEditor.DataContext = null;
		}
		#endregion

		#region Properties
		/// <summary>
		/// CLR wrapper over the dependency property; setting it triggers
		/// ShowOnlyGalberixPropertiesChanged.
		/// </summary>
		public bool ShowOnlyGalberixProperties
		{
			get { return (bool)this.GetValue(ShowOnlyGalberixPropertiesProperty); }
			set { this.SetValue(ShowOnlyGalberixPropertiesProperty, value); }
		}
		#endregion
	}
}
