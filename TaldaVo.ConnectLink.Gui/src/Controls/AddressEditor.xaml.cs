/*
 * A WPF control that edits an Address taken from its DataContext and suggests addresses drawn from
 * all stored contacts. The constructor loads the country list and builds one suggestion per
 * distinct non-empty address. It then hooks the autocomplete box's selection, so that picking a
 * suggestion copies that address into the bound Address. Focus handlers remember a field's text on
 * entry and raise the bubbling ControlTextChanged event on exit only when the text changed. A
 * binding update on the address box raises the event every time. A bool dependency property hides
 * or shows the GPS block and the country controls.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Gui.Controls
{
  /// <summary>
  /// Interaction logic for AddressEditor.xaml
  /// </summary>
  public partial class AddressEditor
  {
    /// <summary>
    /// WPF runs the change callback only when the value actually changes, so the control's initial
    /// visibility comes from its XAML.
    /// </summary>
    public static readonly DependencyProperty ShowOnlyGalberixPropertiesProperty =
      DependencyProperty.Register("ShowOnlyGalberixProperties", typeof(bool), typeof(AddressEditor),
        new UIPropertyMetadata(false, ShowOnlyGalberixPropertiesChanged));

    public bool ShowOnlyGalberixProperties
    {
      get => (bool)GetValue(ShowOnlyGalberixPropertiesProperty);

      set => SetValue(ShowOnlyGalberixPropertiesProperty, value);
    }

    private static void ShowOnlyGalberixPropertiesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      if(!(sender is AddressEditor control)) 
        return;

        if (control.ShowOnlyGalberixProperties)
        {
          // Hidden rather than Collapsed keeps the space these elements occupy, so the surrounding
          // layout does not shift when the property toggles.
          control.gpsBlock.Visibility = Visibility.Hidden;
          control.countryLabel.Visibility = Visibility.Hidden;
          control.cbCountries.Visibility = Visibility.Hidden;
        }
        else
        {
          control.gpsBlock.Visibility = Visibility.Visible;
          control.countryLabel.Visibility = Visibility.Visible;
          control.cbCountries.Visibility = Visibility.Visible;
        }
    }
    public AddressEditor()
    {
      this.InitializeComponent();
      // Any exception while loading countries or contacts is caught and ignored, so the control
      // still appears, without suggestions if the failure came before AddList.
      try
      {
        cbCountries.ItemsSource = Utilities.GetCountryList();

        var items = new ObservableCollection<AutoCompleteEntry>();
        var contacts = new ObservableCollection<Contact>(SqliteDatabaseConnection.Instance.GetAllContacts());
        foreach (var entry in contacts)
        {
          // Each of the four addresses is flattened to one line, e.g. "Main St 1\r\n12345 Town"
          // becomes "Main St 1 12345 Town". Empty results and display names already listed are
          // skipped, so two contacts sharing an address yield one entry that returns the first
          // contact's Address.
          var temp = entry.Address.ToString();
          temp = temp.Replace("\r\n", " ").Trim();
          if (!string.IsNullOrEmpty(temp)
              && !items.Where(i => i.DisplayName == temp).ToList().Any())
            items.Add(new AutoCompleteEntry(new System.Collections.Generic.List<string>() { entry.Address.Street, entry.FirstName, entry.LastName, entry.Company, entry.FullName }, entry.Address, temp, entry.Address.Street));

          temp = entry.BusinessAddress.ToString();
          temp = temp.Replace("\r\n", " ").Trim();
          if (!string.IsNullOrEmpty(temp)
              && !items.Where(i => i.DisplayName == temp).ToList().Any())
            items.Add(new AutoCompleteEntry(new System.Collections.Generic.List<string>() { entry.BusinessAddress.Street, entry.FirstName, entry.LastName, entry.Company, entry.FullName }, entry.BusinessAddress, temp, entry.BusinessAddress.Street));

          temp = entry.BillingAddress.ToString();
          temp = temp.Replace("\r\n", " ").Trim();
          if (!string.IsNullOrEmpty(temp)
              && !items.Where(i => i.DisplayName == temp).ToList().Any())
            items.Add(new AutoCompleteEntry(new System.Collections.Generic.List<string>() { entry.BillingAddress.Street, entry.FirstName, entry.LastName, entry.Company, entry.FullName }, entry.BillingAddress, temp, entry.BillingAddress.Street));

          temp = entry.OtherAddress.ToString();
          temp = temp.Replace("\r\n", " ").Trim();
          if (!string.IsNullOrEmpty(temp)
              && !items.Where(i => i.DisplayName == temp).ToList().Any())
            items.Add(new AutoCompleteEntry(new System.Collections.Generic.List<string>() { entry.OtherAddress.Street, entry.FirstName, entry.LastName, entry.Company, entry.FullName }, entry.OtherAddress, temp, entry.OtherAddress.Street));
        }

        tbAddress.AddList(items);
        // Selecting a suggestion in the inner combo box fills the bound address through
        // comboBox_SelectionChanged.
        tbAddress.comboBox.SelectionChanged += comboBox_SelectionChanged;
      }
      catch { }
    }
    /// <summary>
    /// Holds the text of whichever field last gained focus; both the address box and the plain text
    /// boxes share it, so it is meaningful only between a GotFocus and the matching LostFocus.
    /// </summary>
    private string mFocusText;

    private void tbAddress_LostFocus(object sender, RoutedEventArgs e)
    {
      if (((AutoCompleteTextBox)sender).Text == mFocusText)
        return;
      RaiseTextChangedEvent();
    }

    private void tbAddress_GotFocus(object sender, RoutedEventArgs e)
    {
      mFocusText = ((AutoCompleteTextBox)sender).Text;
    }

    /// <summary>
    /// Fires when a binding pushes a source value into the address box, so programmatic changes
    /// also notify listeners, without the focus comparison.
    /// </summary>
    private void tbAddress_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
    {
      RaiseTextChangedEvent();
    }

    private void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
      if (((TextBox)sender).Text == mFocusText)
        return;
      RaiseTextChangedEvent();
    }

    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      mFocusText = ((TextBox)sender).Text;
    }

    private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Nothing happens when no suggestion is selected, when it carries no Address, or when the
      // DataContext is not an Address.
      if (tbAddress.SelectedEntry == null || tbAddress.SelectedEntry.ReturnObject == null) return;

      if (!(tbAddress.SelectedEntry.ReturnObject is Address)) 
        return;

      var address = (Address)tbAddress.SelectedEntry.ReturnObject;
      if(!(DataContext is Address dc))
        return;

      // Values are copied into the existing DataContext object rather than replacing it, so the
      // bindings keep pointing at the same object.
      dc.CopyValuesFrom(address);
    }


    /// <summary>
    /// The bubble strategy lets a parent element handle ControlTextChanged from any editor nested
    /// inside it.
    /// </summary>
    public static readonly RoutedEvent ControlTextChangedEvent =
      EventManager.RegisterRoutedEvent("ControlTextChanged", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(AddressEditor));

    public event RoutedEventHandler ControlTextChanged
    {
      add => AddHandler(ControlTextChangedEvent, value);

      remove => RemoveHandler(ControlTextChangedEvent, value);
    }

    void RaiseTextChangedEvent()
    {
      var newEventArgs = new RoutedEventArgs(ControlTextChangedEvent);
      RaiseEvent(newEventArgs);
    }
  }
}
