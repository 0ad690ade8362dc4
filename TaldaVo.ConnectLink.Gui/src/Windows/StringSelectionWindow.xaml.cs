/*
 * Modal dialog that shows a list of "content,tag" entries as radio buttons, plus an optional
 * custom entry, and returns the user's choice as a string array. ShowWin builds and shows the
 * window, and AddRadios creates the radios. Checking a radio runs rb_Checked, which stores the
 * radio's ordinal in mIndex and puts its tag or the custom string into tbResult. When the window
 * closes, by a button or the frame, Result holds the text (or a marker) followed by mIndex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui.Converters;

namespace TaldaVo.ConnectLink.Gui.Windows {
    /// <summary>
    /// Interaction logic for StringSelectionWindow.xaml
    /// </summary>
    public partial class StringSelectionWindow : Window {
        private List<string> mStringList;
        private bool mCustom;
        private bool mForceFileFormat;
        private bool mPreview;
        /// <summary>
        /// One-based ordinal of the radio to pre-check; 0 pre-checks the first list radio.
        /// </summary>
        private int mSelection;
        /// <summary>
        /// Ordinal taken from the last checked radio's name, e.g. "3" for rb_3; stays null if no
        /// radio was ever checked.
        /// </summary>
        private string mIndex;
        /// <summary>
        /// Stays null until a close path sets it. Element 0 is the chosen text or a marker and
        /// element 1 is mIndex. When Select is pressed while the custom box is editable, element 2
        /// holds the custom text.
        /// </summary>
        public string[] Result { get; set; }
        private string mCustomString;

        public StringSelectionWindow(Window owner, bool allowCustom, bool preview, bool forceFileFormat, bool multiple, bool skip, bool enforceEmpty, string header, string textMessage, List<string> stringList, string customString, int selection) {
            InitializeComponent();
            this.Owner = owner;
            this.tbSelectionText.Text = textMessage;
            this.mStringList = stringList;
            this.mCustom = allowCustom;
            this.mForceFileFormat = forceFileFormat;
            this.mSelection = selection;
            this.gbSelect.Header = header;
            this.mCustomString = customString;
            this.mPreview = preview;

            if (skip) {
                this.btnCancel.Content = LocaleSelector.GetValue("Skip");
                this.btnCancelAll.Content = LocaleSelector.GetValue("SkipAll");
            }
            if (multiple) {
                this.btnCancelAll.Visibility = Visibility.Visible;
            }

            if (enforceEmpty) {
                // Select's enabled state follows tbResult's text through NullToBoolConverter.
                this.btnSelect.SetBinding(IsEnabledProperty, new Binding("IsEnabled") { ElementName = "tbResult", Path = new PropertyPath("Text"), Converter = new NullToBoolConverter() });
            }
            // Runs after all fields are set because AddRadios reads them, and pre-checking a radio
            // already fires rb_Checked, which writes tbCustom and tbResult.
            this.AddRadios();
        }

        public static string[] ShowWin(Window owner, bool allowCustom, bool preview, bool forceFileFormat, bool multiple, bool skip, bool enforceEmpty, string windowTitle, string header, string message, List<string> stringList, string customString, int selection)
        {
            StringSelectionWindow selectionWindow = new StringSelectionWindow(owner, allowCustom, preview, forceFileFormat, multiple, skip, enforceEmpty, header, message, stringList, customString, selection)
            {
                Title = windowTitle
            };

            // Blocks until the window closes; if no button set Result, OnClosing has filled it by
            // then.
            selectionWindow.ShowDialog();
            return selectionWindow.Result;
        }

        private void AddRadios()
        {
            // Counts every entry, including malformed ones skipped below, so ordinals match list
            // positions: for ["A,a", "bad", "C,c"] the radios are rb_1 and rb_3.
            int counter = 0;

            foreach (string item in this.mStringList)
            {
                counter++;
                string[] tags = item.Split(',');
                // Only entries with exactly one comma become radios: "Label,tag" gives content
                // "Label" and tag "tag", while "x" or "a,b,c" is skipped.
                if (tags.Length == 2)
                {
                    string content = tags[0];
                    string tag = tags[1];
                    var grid = new Grid();
                    grid.ColumnDefinitions.Add(new ColumnDefinition{Width = GridLength.Auto});
                    grid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});

                    var radio = new RadioButton {Content = content, Tag = tag, Margin = new Thickness(5), GroupName = "SelectionGroup", Name = string.Format("rb_{0}", counter.ToString(CultureInfo.InvariantCulture))};
                    // The handler is attached before IsChecked is set, so pre-checking fills
                    // tbResult and mIndex at once.
                    radio.Checked += rb_Checked;

                    // With mSelection 0, only entry 1 qualifies, so if entry 1 is malformed
                    // nothing is pre-checked.
                    if (counter == mSelection || ((mSelection == 0) && counter == 1))
                    {
                        radio.IsChecked = true;
                    }

                    Grid.SetColumn(radio, 0);
                    grid.Children.Add(radio);

                    if (this.mPreview)
                    {
                        // In preview mode each entry gets an editable box seeded with its tag and
                        // limited to 50 characters.
                        var textbox = new TextBox {Text = tag, Margin = new Thickness(5), MaxLength = 50};
                        textbox.PreviewTextInput += TbCustom_OnPreviewTextInput;
                        // Edits overwrite tbResult. The radio's Tag is not updated, so re-checking
                        // the radio resets tbResult to the original tag.
                        textbox.TextChanged += this.TbCustom_OnTextChanged;
                        // The Path set here replaces the constructor's path, so the box is enabled
                        // exactly while its radio is checked.
                        var binding = new Binding("IsEnabled") { Source = radio, Path = new PropertyPath("IsChecked") };
                        textbox.SetBinding(IsEnabledProperty, binding);
                        Grid.SetColumn(textbox, 1);
                        grid.Children.Add(textbox);
                    }

                    this.spRadios.Children.Add(grid);
                }
            }

            if (this.mCustom)
            {
                var radio = new RadioButton { Content = LocaleSelector.GetValue("field_UseCustom") , Tag = "tag_custom", Margin = new Thickness(5), GroupName = "SelectionGroup"};
                // The custom radio takes the next ordinal after all list entries. It is
                // pre-checked only on an exact match, never by the 0 default.
                counter++;
                radio.Name = string.Format("rb_{0}", counter.ToString(CultureInfo.InvariantCulture));
                radio.Checked += this.rb_Checked;
                if (counter == mSelection)
                {
                    radio.IsChecked = true;
                }
                this.spRadios.Children.Add(radio);
            }
        }

        private void TbCustom_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (this.mForceFileFormat)
            {
                // Marking the event handled drops typed text that Utilities.IsTextAllowed rejects;
                // without mForceFileFormat, all input passes.
                e.Handled = !Utilities.IsTextAllowed(e.Text);
            }
        }

        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (this.mForceFileFormat)
            {
                // Non-string clipboard data is always cancelled, and string data is cancelled when
                // IsTextAllowed rejects it.
                if (e.DataObject.GetDataPresent(typeof(String)))
                {
                    String textObject = (String)e.DataObject.GetData(typeof(String));
                    if (!Utilities.IsTextAllowed(textObject)) { e.CancelCommand(); }
                } 
                else 
                { 
                    e.CancelCommand();
                }
            }
        }

        private void TbCustom_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Assumes the sender is a TextBox.
            this.tbResult.Text = ((TextBox)sender).Text;
        }

        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            if (rb == null)
            {
                return;
            }
            // "rb_4" splits to ["rb", "4"]; a name without '_' leaves mIndex unchanged.
            var rbNameArray = rb.Name.Split(new[] { '_' });
            if (rbNameArray.Length > 1)
            {
                this.mIndex = rbNameArray[1];
            }
            // The custom radio unlocks tbCustom and loads mCustomString, or empty text, into both
            // boxes.
            if (((RadioButton)sender).Tag.ToString() == "tag_custom")
            {
                this.tbCustom.IsReadOnly = false;
                if (!string.IsNullOrEmpty(this.mCustomString))
                {
                    this.tbCustom.Text = this.mCustomString;
                    this.tbResult.Text = this.mCustomString;
                }
                else
                {
                    this.tbCustom.Text = string.Empty;
                    this.tbResult.Text = string.Empty;
                }
            }
            else
            {
                // A list radio locks tbCustom (its text is kept) and uses the radio's tag as the
                // result.
                this.tbCustom.IsReadOnly = true;
                this.tbResult.Text = ((RadioButton)sender).Tag.ToString();
            }
        }

        protected override void OnClosing(CancelEventArgs e) {
            // Fills Result only when no button did, so closing via the frame returns the same
            // shape as Cancel.
            if (this.Result == null)
            {
                this.Result = new[] { string.Empty, this.mIndex };
            }
			base.OnClosing(e);
		}

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = new[] { string.Empty, this.mIndex };
            this.Close();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Read-only means the last checked radio was a list entry, giving two elements; an
            // editable box adds tbCustom.Text as a third.
            if (this.tbCustom.IsReadOnly)
            {
                this.Result = new[] { tbResult.Text, this.mIndex };
            }
            else
            {
                this.Result = new[] { tbResult.Text, this.mIndex, this.tbCustom.Text };
            }
            this.Close();
        }

        private void CancelAll_Click(object sender, RoutedEventArgs e)
        {
            // The "event_cancelall" marker lets the caller tell Cancel All apart from Cancel,
            // whose element 0 is empty.
            this.Result = new[] { "event_cancelall", this.mIndex };
            this.Close();
        }
    }
}
