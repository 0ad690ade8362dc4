using System.Linq;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;
using TaldaVo.ConnectLink.Common;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for ProblemSolution.xaml
    /// </summary>
    public partial class ProblemSolution : Window
    {
        private readonly string m_problem;
        private readonly string m_solution;
        private readonly string m_url;
        private readonly System.Exception m_ex;

        //
        //ProblemSolution
        //Job: Provides a way to display a readable, hopefully useful, problem/solution pair to the user when and exception occurs
        //Parameters: owner - The window to open this window from, most likely the main window.
        //            problem - An explanantion of the problem encountered.
        //            solution - A solution to the problem
        //            url - A link for more details about the solution if one is available
        //            ex - The exception that was encoutnered.
        public ProblemSolution(Window owner,string problem, string solution,string url, System.Exception ex)
        {
            m_problem = problem;
            m_solution = solution;
            m_ex = ex;
            m_url = url;
            this.Owner = owner;
            InitializeComponent();
        }

        /// <summary>
        /// Filled on Initialized, which fires within InitializeComponent after the fields are
        /// already set in the constructor.
        /// </summary>
        private void Window_Initialized(object sender, System.EventArgs e)
        {
            ProblemText.Text = m_problem;
            SolutionText.Text = m_solution;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnReport_Click(object sender, RoutedEventArgs e)
        {
            // Closed first so the ticket flow opens over the owner rather than this dialog.
            this.Close();
            TicketSupport.SendTroubleTicket(Owner, m_ex);
        }

        private void BtnFaq_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(m_url))
                return;
            System.Diagnostics.Process.Start(m_url); 
        }

        private void BtnDetails_OnClick(object sender, RoutedEventArgs e)
        {
            // A null exception shows an empty details view rather than failing.
            new SimpleTextViewer(TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["ExceptionReporter_Title"], m_ex != null ? m_ex.ToString() : string.Empty).ShowDialog();
        }
    }
}
