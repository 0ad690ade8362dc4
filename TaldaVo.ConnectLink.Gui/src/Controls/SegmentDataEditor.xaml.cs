/*
 * Code-behind for an editor bound to a Segment, where a checkbox chooses whether the segment uses
 * the customer address. Checking hides and collapses the inspection location editor and sets the
 * flag, while unchecking shows the editor again and clears the flag.
 */
using TaldaVo.ConnectLink.Common.Jobs;
using System.Windows;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Interaction logic for SegmentDataEditor.xaml
    /// </summary>
    public partial class SegmentDataEditor : UserControl
    {
        public SegmentDataEditor()
        {
            InitializeComponent();
            // Removes the resources declared on this control once the XAML has been loaded.
            this.Resources.Clear();
        }

        private void UseCustomerAddress_Checked(object sender, RoutedEventArgs e)
        {
            this.inspectionLocationEditor.Visibility = System.Windows.Visibility.Collapsed;

            var seg = this.DataContext as Segment;
            // With no Segment as DataContext, only the visual state changes.
            if (seg != null)
                seg.UseCustomerAddress = true;

            inspectionExpander.IsExpanded = false;
        }

        private void UseCustomerAddress_Unchecked(object sender, RoutedEventArgs e)
        {
            this.inspectionLocationEditor.Visibility = System.Windows.Visibility.Visible;

            var seg = this.DataContext as Segment;
            // The expander is left collapsed; the user has to reopen it.
            if (seg != null)
                seg.UseCustomerAddress = false;
        }     
    }
}
