using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// A text box that offers the AutoCompleteEntry items whose keywords start with the typed
    /// text in a drop-down; picking one sets SelectedEntry and puts its SelectName in the box.
    /// </summary>
    public class AutoCompleteTextBox : Grid
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
            typeof(AutoCompleteTextBox), new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

        internal readonly TextBox textBox = new TextBox();
        internal readonly ComboBox comboBox = new ComboBox();
        private readonly List<AutoCompleteEntry> mEntries = new List<AutoCompleteEntry>();
        private bool mSettingText;

        public AutoCompleteTextBox()
        {
            // The combo box only supplies the drop-down; it sits hidden under the text box.
            comboBox.IsSynchronizedWithCurrentItem = false;
            comboBox.IsTabStop = false;
            comboBox.Visibility = Visibility.Hidden;
            comboBox.SelectionChanged += comboBox_SelectionChanged;
            textBox.TextChanged += textBox_TextChanged;
            Children.Add(comboBox);
            Children.Add(textBox);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The entry last picked from the drop-down; typing clears it.
        /// </summary>
        public AutoCompleteEntry SelectedEntry { get; private set; }

        public void AddList(IEnumerable<AutoCompleteEntry> entries)
        {
            mEntries.AddRange(entries);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteTextBox)d;
            if (box.textBox.Text != (string)e.NewValue)
            {
                box.mSettingText = true;
                box.textBox.Text = (string)e.NewValue;
                box.mSettingText = false;
            }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Text = textBox.Text;
            if (mSettingText)
                return;
            SelectedEntry = null;
            string typed = textBox.Text;
            var matches = string.IsNullOrEmpty(typed)
                ? new List<AutoCompleteEntry>()
                : mEntries.Where(entry => entry.KeywordStrings.Any(k => k != null
                    && k.StartsWith(typed, StringComparison.CurrentCultureIgnoreCase))).ToList();
            comboBox.ItemsSource = matches;
            comboBox.IsDropDownOpen = matches.Count > 0 && textBox.IsKeyboardFocused;
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var entry = comboBox.SelectedItem as AutoCompleteEntry;
            if (entry == null)
                return;
            SelectedEntry = entry;
            mSettingText = true;
            textBox.Text = entry.SelectName;
            mSettingText = false;
            comboBox.IsDropDownOpen = false;
            textBox.Focus();
            textBox.CaretIndex = textBox.Text.Length;
        }
    }
}
