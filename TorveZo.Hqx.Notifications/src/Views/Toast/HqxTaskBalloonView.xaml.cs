using System.Windows;
using System.Windows.Input;
using TorveZo.Hqx.Notifications.ViewModels.Toast;

namespace TorveZo.Hqx.Notifications.Views.Toast
{
    public partial class HqxTaskBalloonView
    {
        public HqxTaskBalloonView()
        {
            InitializeComponent();
        }

        private HqxTaskBalloonViewModel Model
        {
            get { return (HqxTaskBalloonViewModel)DataContext; }
        }

        private void Balloon_MouseEnter(object sender, MouseEventArgs e)
        {
            Model.MouseEnter();
        }

        private void Balloon_MouseLeave(object sender, MouseEventArgs e)
        {
            Model.MouseLeave();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Model.Close();
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            Model.HyperlinkNavigate();
        }
    }
}
