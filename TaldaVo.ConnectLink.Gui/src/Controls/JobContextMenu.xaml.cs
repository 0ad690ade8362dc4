/*
 * Context menu that copies its data context into Tag when that context is a Job, and clears Tag
 * otherwise.
 */
using TaldaVo.ConnectLink.Common.Jobs;
using System.Windows;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Interaction logic for JobContextMenu.xaml
    /// </summary>
    public partial class JobContextMenu : ContextMenu
    {
        public JobContextMenu()
        {
            InitializeComponent();
            this.DataContextChanged += onDataContextChanged;
        }

        private void onDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any non-Job context, including null, sets Tag to null, so Tag holds either a Job or
            // nothing.
            if (this.DataContext is Job)
            {
                Tag = DataContext;
            }
            else
            {
                Tag = null;
            }
        }
    }
}
