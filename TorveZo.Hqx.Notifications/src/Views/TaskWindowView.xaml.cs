using System.Windows.Controls;
using TorveZo.Hqx.Notifications.ViewModels;

namespace TorveZo.Hqx.Notifications.Views
{
    public partial class TaskWindowView
    {
        public TaskWindowView()
        {
            InitializeComponent();
        }

        private void Tasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((TaskWindowViewModel)DataContext).RowSelect();
        }
    }
}
