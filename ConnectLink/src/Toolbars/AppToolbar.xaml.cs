/*
 * Exposes a MultipleJobsSelected dependency property that the toolbar's markup can bind to. It is
 * kept in step with the job selector's SelectedJobsCount through a one-way binding and
 * CountToBoolConverter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Gui.Converters;
using TaldaVo.ConnectLink.Gui.Windows;
using MenuItem = System.Windows.Controls.MenuItem;

namespace ConnectLink.Toolbars
{
    /// <summary>
    /// Interaction logic for AppToolbar.xaml
    /// </summary>
    public partial class AppToolbar : ToolBar
    {
        public static readonly DependencyProperty MultipleJobsSelectedProperty =
            DependencyProperty.Register("MultipleJobsSelected", typeof(bool), typeof(AppToolbar));

        public AppToolbar()
        {
            InitializeComponent();
            Loaded += AppToolbar_Loaded;
        }

        private void AppToolbar_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so the binding is created only on the first Loaded event, even if
            // the toolbar is unloaded and loaded again.
            Loaded -= AppToolbar_Loaded;
            // nameof here yields just SelectedJobsCount, the property path resolved against the
            // JobSelector source.
            var b = new Binding(nameof(AppLauncher.Instance.JobSelector.SelectedJobsCount))
            {
                Source = AppLauncher.Instance.JobSelector,
                Converter = CountToBoolConverter.Instance,
                Mode = BindingMode.OneWay
            };
            SetBinding(MultipleJobsSelectedProperty, b);
        }

        public bool MultipleJobsSelected
        {
            get { return (bool) GetValue(MultipleJobsSelectedProperty); }
            set { SetValue(MultipleJobsSelectedProperty, value); }
        }
    }
}
