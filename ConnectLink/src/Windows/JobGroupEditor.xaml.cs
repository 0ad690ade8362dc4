/*
 * Shows a modal dialog whose DataContext is the passed JobGroup itself rather than a copy. ShowWin
 * returns that group only if OK was clicked. m_group starts out null, so closing the window any
 * other way returns null.
 */
using System.Windows;
using TaldaVo.ConnectLink.Common.Jobs;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for JobGroupEditor.xaml
    /// </summary>
    public partial class JobGroupEditor : Window
    {
        JobGroup m_group;
        /// <summary>
        /// The group returned/edited
        /// </summary>
        public JobGroup Group { get { return m_group; } set { m_group = value; } }
        public JobGroupEditor(Window owner, JobGroup group)
        {
            InitializeComponent();
            Owner = owner;
            this.DataContext = group;
            // Focusing the name box and selecting its text lets typing replace the current name at
            // once.
            tbName.Focus();
            tbName.SelectAll();
        }
        public static JobGroup ShowWin(Window owner, string windowTitle, JobGroup group)
        {
            JobGroupEditor win = new JobGroupEditor(owner, group) { Title = windowTitle };
            win.ShowDialog();
            return win.Group;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is JobGroup)
                m_group = (JobGroup)DataContext;
            Close();
        }
    }
}
