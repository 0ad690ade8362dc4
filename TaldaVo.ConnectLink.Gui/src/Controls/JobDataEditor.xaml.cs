/*
 * Checking the use-customer-address option hides the inspection location editor, sets the job flag
 * and collapses the inspection expander; unchecking shows the editor again and clears the flag.
 */
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Interaction logic for JobDataEditor.xaml
    /// </summary>
    public partial class JobDataEditor : UserControl
    {
        public JobDataEditor()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so it removes any resources the XAML declared on
            // this control.
            this.Resources.Clear();
        }
private void UseCustomerAddress_Checked(object sender, RoutedEventArgs e)
{
inspectionLocationEditor.Visibility = Visibility.Collapsed;
if (DataContext is Job job)
{
job.UseCustomerAddress = true;
}
this.inspectionExpander.IsExpanded = false;
}

private void UseCustomerAddress_Unchecked(object sender, RoutedEventArgs e)
{
            inspectionLocationEditor.Visibility = Visibility.Visible;
            if (DataContext is Job job) job.UseCustomerAddress = false;
        }
	}
}
