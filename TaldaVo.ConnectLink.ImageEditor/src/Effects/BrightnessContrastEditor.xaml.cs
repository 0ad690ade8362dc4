/*
 * A dialog window titled with the localized "Brightness" and "Contrast" strings. OK sets
 * DialogResult to true and Cancel sets it to false, then each closes the window, so a caller of
 * ShowDialog learns which button was pressed.
 */
using System.Windows;
using TaldaVo.ConnectLink.Common.Locale;

namespace TaldaVo.ConnectLink.ImageEditor.Effects
{
    /// <summary>
    /// Interaction logic for BrightnessContrastEditor.xaml
    /// </summary>
    public partial class BrightnessContrastEditor : Window
    {
        public BrightnessContrastEditor()
        {
            this.InitializeComponent();
            this.Title = LocaleSelector.Instance.Strings["Brightness"] + " / " + LocaleSelector.Instance.Strings["Contrast"];
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
