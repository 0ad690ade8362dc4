/*
 * Code-behind for a results list: AddResult appends one string per call to list_results in call
 * order, and ClearResults empties it.
 */
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.VideoConfigurationWizard
{
    /// <summary>
    /// Interaction logic for VideoConfigurationLogDisplay.xaml
    /// </summary>
    public partial class VideoConfigurationLogDisplay : UserControl
    {
        public VideoConfigurationLogDisplay()
        {
            InitializeComponent();
        }

        public void AddResult(string result)
        {
            this.list_results.Items.Add(result);
        }

        public void ClearResults()
        {
            this.list_results.Items.Clear();
        }
    }
}
