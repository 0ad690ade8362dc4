/*
 * Shows a modal choice between two conflicting jobs and reports which history action the user
 * picked. ShowSelection resets a static result to Cancel, opens the window over its owner and
 * blocks in ShowDialog. Each button handler writes the result and closes, so closing the window
 * any other way leaves Cancel. The window is its own data context for the two jobs and the compare
 * type, and SetupStrings fills the header and the two side tags from localized strings chosen by
 * that type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for JobHistorySelectionWindow.xaml
    /// </summary>
    public partial class JobHistorySelectionWindow : Window
    {
        /// <summary>
        /// Static, so the result outlives the window instance and ShowSelection can still read it
        /// after ShowDialog returns; every instance shares this one value.
        /// </summary>
        private static HistorySelectionType mHistorySelectionType;

        private readonly Job mMatch;

        private readonly Job mDuplicate;

        private readonly HistoryCompareType mType;

        public Job Match { get { return mMatch; } }

        public Job Duplicate { get { return mDuplicate; } }

        public HistoryCompareType Type { get { return mType; } }

        public JobHistorySelectionWindow(Job match, Job duplicate, HistoryCompareType type)
        {
            mMatch = match;
            mDuplicate = duplicate;
            mType = type;

            // The window itself is the binding source, so XAML bindings can read Match, Duplicate
            // and Type.
            DataContext = this;

            InitializeComponent();

            SetupStrings();
        }

        public static HistorySelectionType ShowSelection(Window owner, Job match, Job duplicate, HistoryCompareType type)
        {
            mHistorySelectionType = HistorySelectionType.Cancel;

            var jhsw = new JobHistorySelectionWindow(match, duplicate, type) { Owner = owner };
            jhsw.ShowDialog();

            return mHistorySelectionType;
        }

        private void SetupStrings()
        {
            // Only the two newer cases give the sides different tags: for example, ImportNewer
            // labels the import side newer and the export side older. A type not listed here
            // leaves all three text blocks untouched.
            switch (mType)
            {
                case HistoryCompareType.Duplicate:
                    tbHistoryTypeDescription.Text = LocaleSelector.GetValue("History_ImportHeaderDuplicate");
                    tbImportTag.Text = LocaleSelector.GetValue("History_DuplicateTag");
                    tbExportTag.Text = LocaleSelector.GetValue("History_DuplicateTag");
                    break;
                case HistoryCompareType.ImportNewer:
                    tbHistoryTypeDescription.Text = LocaleSelector.GetValue("History_ImportHeaderImportNewer");
                    tbImportTag.Text = LocaleSelector.GetValue("History_NewerTag");
                    tbExportTag.Text = LocaleSelector.GetValue("History_OlderTag");
                    break;
                case HistoryCompareType.BothChanged:
                    tbHistoryTypeDescription.Text = LocaleSelector.GetValue("History_ImportHeaderBothChanged");
                    tbImportTag.Text = LocaleSelector.GetValue("History_ModifiedTag");
                    tbExportTag.Text = LocaleSelector.GetValue("History_ModifiedTag");
                    break;
                case HistoryCompareType.InternalNewer:
                    tbHistoryTypeDescription.Text = LocaleSelector.GetValue("History_ImportHeaderInternalNewer");
                    tbImportTag.Text = LocaleSelector.GetValue("History_OlderTag");
                    tbExportTag.Text = LocaleSelector.GetValue("History_NewerTag");
                    break;
            }
        }

        private void self_loaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus on the create-copy button once the window has loaded.
            Keyboard.Focus(btnCreateCopy);
        }

        private void Cancel_click(object sender, RoutedEventArgs e)
        {
            mHistorySelectionType = HistorySelectionType.Cancel;
            Close();
        }

        private void BtnCreateCopy_OnClick(object sender, RoutedEventArgs e)
        {
            // A checked cbSameSelection turns the choice into its All variant, for example
            // CreateCopyAll instead of CreateCopy; unchecked or indeterminate gives the single
            // variant.
            mHistorySelectionType = cbSameSelection.IsChecked == true ? HistorySelectionType.CreateCopyAll : HistorySelectionType.CreateCopy;
            Close();
        }

        private void BtnSkip_OnClick(object sender, RoutedEventArgs e)
        {
            mHistorySelectionType = cbSameSelection.IsChecked == true ? HistorySelectionType.SkipAll : HistorySelectionType.Skip;
            Close();
        }
    }
}
