/*
 * Lets one address grid edit any of a Contact's four addresses, chosen by an address-type combo
 * box. A checkbox shows, and can set, whether the chosen type is the contact's default address.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Gui.Controls
{
	public partial class UserEditor : UserControl
	{
		public UserEditor()
		{
			InitializeComponent();
		}

		private void cbAddressType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count <= 0)
				return;

			// Skips any selection whose first added item is not an AddressType.
			if (e.AddedItems[0] is AddressType == false)
				return;

			AddressType dt = (AddressType)e.AddedItems[0];
			Contact cont = this.DataContext as Contact;

			// The country list is reloaded on every type change, even when DataContext is not a
			// Contact.
			cbCountries.ItemsSource = Utilities.GetCountryList();

			if (cont == null)
				return;

			switch (dt)
			{
			case AddressType.Home:
				gridAddress.DataContext = cont.Address;
				break;

			case AddressType.Business:
				gridAddress.DataContext = cont.BusinessAddress;
				break;

			case AddressType.Billing:
				gridAddress.DataContext = cont.BillingAddress;
				break;

			case AddressType.Other:
				gridAddress.DataContext = cont.OtherAddress;
				break;
			}

			// For example, picking Billing on a contact whose default is Home leaves the box
			// unchecked.
			cbAddressDefault.IsChecked = (cont.DefaultAddress == dt);
		}

		/// <summary>
		/// Makes the type currently selected in the combo box the contact's default. It does
		/// nothing without a Contact as DataContext or without an AddressType selected.
		/// </summary>
		private void cbAddressDefault_Checked(object sender, RoutedEventArgs e)
		{
			Contact cont = this.DataContext as Contact;
			if (cont == null)
				return;

			if (cbAddressType.SelectedItem is AddressType)
				cont.DefaultAddress = (AddressType)cbAddressType.SelectedItem;
		}
	}
}
