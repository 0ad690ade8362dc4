using System.Windows;
using TaldaVo.ConnectLink.Common.Locale;

namespace TaldaVo.ConnectLink.ImageEditor.Effects
{
    /// <summary>
    /// Dialog bound to a live EmbossEffect (DataContext); OK keeps the effect, Cancel drops it.
    /// </summary>
    public partial class EmbossEffectEditor : Window
    {
        public EmbossEffectEditor()
        {
            this.InitializeComponent();
            this.Title = LocaleSelector.Instance.Strings["Emboss"];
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
