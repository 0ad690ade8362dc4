/*
 * Shows the details of an IMAPIException in a dialog. The constructor stores the exception before
 * InitializeComponent, so the Initialized handler can fill the problem, solution and error texts
 * from it. The report button and the raw code line are shown only for particular solution and
 * error kinds. Reporting closes the window and then hands the exception to the ticket sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IMAPI2.Interop;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Common.Locale;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for DvdError.xaml
    /// </summary>
    public partial class DvdError : Window
    {

        private IMAPIException m_ex;
        public DvdError(IMAPIException ex)
        {
            this.m_ex = ex;
            InitializeComponent();
        }
        #region Events

        private void Window_Initialized(object sender, EventArgs e)
        {
            // With a null exception every text and visibility keeps its XAML default.
            if (this.m_ex != null)
            {
                this.ProblemText.Text = m_ex.ErrorProblemType.ToString(true);
                this.SolutionText.Text = m_ex.ErrorSolutionType.ToString(true);
                this.ErrorText.Text = m_ex.ErrorType.ToString(true);
                // X8 pads the HRESULT to eight hex digits, so a value of 255 shows as 0x000000FF
                // after the return code.
                this.RawErrorText.Text = string.Format("({0} 0x{1:X8})", m_ex.IMAPIReturnCode, m_ex.HRESULT);

                this.BtnReport.Visibility = (m_ex.ErrorSolutionType == IMAPIException.SolutionType.ReportIssue) ? Visibility.Visible : Visibility.Collapsed;
                this.RawErrorText.Visibility = (m_ex.ErrorType == IMAPIException.ErrorCode.UnknownError) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnReport_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            TicketSupport.SendTroubleTicket(null, m_ex);
        }
        #endregion
    }
}
