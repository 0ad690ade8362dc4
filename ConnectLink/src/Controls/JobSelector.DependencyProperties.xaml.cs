/*
 * Declares JobSelector's WPF dependency properties for the selected tab, the selected job and the
 * number of selected jobs, all registered without metadata. It also adds a small holder that pairs
 * a progress popup with a cancel flag.
 */
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink.Controls {
    
    public partial class JobSelector : System.Windows.Controls.UserControl, TaldaVo.ConnectLink.Common.Database.IDatabaseSerializable {
        
        public static readonly System.Windows.DependencyProperty SelectedTabProperty = System.Windows.DependencyProperty.Register("SelectedTab", typeof(TaldaVo.ConnectLink.Common.JobTabs.JobTabView), typeof(JobSelector));
        
        public static readonly System.Windows.DependencyProperty SelectedJobProperty = System.Windows.DependencyProperty.Register("SelectedJob", typeof(TaldaVo.ConnectLink.Common.Jobs.Job), typeof(JobSelector));
        
        /// <summary>
        /// No metadata is given, so the default value is 0.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectedJobsCountProperty = System.Windows.DependencyProperty.Register("SelectedJobsCount", typeof(int), typeof(JobSelector));

        /// <summary>
        /// Public mutable fields let a progress popup and a cancel request travel together as one
        /// object.
        /// </summary>
        public class ProgressWrapper {
            public ProgressPopup Progress;
            public bool Cancel;
        }
    }
}
