/*
 * Turns exceptions into localized problem and solution text, then either logs a report or shows it
 * in a dialog, and sends the log file to support. SendTechSupportEmail shows a cancellable popup
 * and starts a BackgroundWorker that zips the log and builds the email content. The completion
 * handler closes the popup, unhooks the events, and then reports an error, stops on cancel, or
 * opens the message. These steps share static fields, so a second call before completion
 * overwrites them.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using TaldaVo.Common;
using ConnectLink.Windows;
using ConnectLink.Email;
using ConnectLink.Properties;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Email;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink
{
    internal class ExceptionReporter
    {
        #region Private Fields

        /// <summary>
        /// Static state for one support-email run, written by SendTechSupportEmail and ZipEmail and
        /// read by the event handlers.
        /// </summary>
        static BackgroundWorker m_worker;
        static ProgressPopup m_progressWnd;
        static EmailMessage m_message;
        static EmailContent m_content;
        static Window m_owner;

        #endregion

        #region Public Methods

        public static void ReportException(Exception ex, string jobFolderPath = null)
        {
            bool translated = true;
            // The body runs exactly once, because translated is cleared at the top and nothing
            // sets it again.
            while (translated)
            {
                translated = false;

                string problem;
                string solution;
                TranslateKnownException(ex, jobFolderPath, out problem, out solution);
                // The report receives the original exception and folder path; the translated text
                // is not passed along.
                AppLauncher.Instance.ActionHistory.CreateExceptionReport(ex, jobFolderPath);
            }
        }

        public static void ShowExceptionReportWindow(Window owner, Exception ex, string jobFolderPath = null)
        {
            bool translated = true;
            while (translated)
            {
                translated = false;

                string problem;
                string solution;
                TranslateKnownException(ex, jobFolderPath, out problem, out solution);

                var dlg = new ProblemSolution(owner, problem, solution, Utilities.GetApplicationUrl(""), ex);
                dlg.ShowDialog();
            }
        }

        public static bool TranslateKnownException(Exception ex, string jobFolderPath, out string problem, out string solution)
        {
            bool translated;
            // Type tests run in order, so an exception that matches more than one type takes the
            // first branch; the fallback still fills both outputs but returns false.
            if (ex is UnauthorizedAccessException)
            {
                problem = LocaleSelector.Instance.Strings["UnauthorizedAccessException_Problem"];
                // The solution text is formatted with the current Windows account name, and the
                // app storage path is then appended on its own line.
                solution = string.Format(LocaleSelector.Instance.Strings["UnauthorizedAccessException_Solution"], System.Security.Principal.WindowsIdentity.GetCurrent().Name);
                solution = solution + Environment.NewLine + Utilities.GetAppStoragePath();
                translated = true;
            }
            else if (ex is JobImportException)
            {
                problem = LocaleSelector.GetValue("ImportException_Problem");
                solution = LocaleSelector.GetValue("ImportException_Solution");
                translated = true;
            }
            else if (ex is ReportOutofMemoryException)
            {
                problem = LocaleSelector.GetValue("OutofMemoryException_Problem");
                solution = LocaleSelector.GetValue("OutofMemoryException_Solution");
                translated = true;
            }
            else if (ex is ReportException)
            {
                problem = LocaleSelector.GetValue("ReportException_Problem");
                solution = LocaleSelector.GetValue("ReportException_Solution");
                translated = true;
            }
            else
            {
                problem = LocaleSelector.Instance.Strings["UnexpectedException_Problem"];
                solution = LocaleSelector.Instance.Strings["UnexpectedException_Solution"];
                translated = false;
            }

            return translated;
        }

        #endregion

        #region Tech Support

        public static void SendTechSupportEmail(Window owner)
        {
            m_owner = owner;
            m_progressWnd = new ProgressPopup(owner) { ShowCancelButton = true };
            m_progressWnd.SetText(LocaleSelector.Instance.Strings["ExceptionReporter_PackagingLogFile"]);
            m_progressWnd.Show();
            m_progressWnd.CancelButtonClicked += m_progressWnd_CancelButtonClicked;

            // WorkerSupportsCancellation must be true, or CancelAsync throws
            // InvalidOperationException.
            m_worker = new BackgroundWorker() { WorkerSupportsCancellation = true };
            m_worker.DoWork += m_worker_DoWork;
            m_worker.RunWorkerCompleted += m_worker_RunWorkerCompleted;
            m_worker.RunWorkerAsync();
        }

        static void m_progressWnd_CancelButtonClicked(object sender, EventArgs args)
        {
            // CancelAsync only sets CancellationPending; the zip is not interrupted, and the flag
            // is read once ZipEmail has finished.
            m_worker.CancelAsync();
            m_progressWnd.SetText(LocaleSelector.Instance.Strings["Cancelling"]);
        }

        static void m_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised through the synchronization context captured by RunWorkerAsync, which is what
            // allows the popup and dialogs to be used here.
            m_progressWnd.SetPercentDone(100);

            // Detaching drops the popup's and worker's references to these static handlers before
            // the next run replaces the fields.
            m_progressWnd.CancelButtonClicked -= m_progressWnd_CancelButtonClicked;
            m_progressWnd.Close();

            m_worker.DoWork -= m_worker_DoWork;
            m_worker.RunWorkerCompleted -= m_worker_RunWorkerCompleted;

            // DoWork sets Cancel only when ZipEmail succeeded and cancellation was requested; a
            // failed zip arrives as e.Error and is reported instead of opening the message.
            if (e.Error != null)
            {
                ShowExceptionReportWindow(m_owner, e.Error, null);
                return;
            }

            if (e.Cancelled)
            {
                return;
            }

            // Reached only when the zip succeeded and no cancellation was pending, so m_message
            // and m_content come from this run.
            m_message.Open(Utilities.SystemData.EmailSettings, m_content, m_owner);
        }

        static void m_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (ZipEmail())
            {
                e.Cancel = true;
            }
        }

        static bool ZipEmail()
        {
            try
            {
                string logPath = Path.Combine(Utilities.LoggingPath, Settings.Default.LogFileName);
                // hh is the 12-hour clock, so 09:30 and 21:30 give the same name; with
                // CreateNewMode an existing file makes Open throw, which the catch passes on to
                // the worker.
                string zipPath = Path.Combine(Utilities.GetAppTempDirectoryPath(), Environment.UserName + String.Format("{0:yyMMddhhmmss}", DateTime.Now) + ".zip");
                // A new message is created on every attempt, before the zip; if the zip fails, the
                // message gets no content and is never opened.
                m_message = new EmailMessage();

                // NoCompression stores the log as it is, and the using block disposes the archive,
                // which finishes the file before it is attached.
                ZipFile zip = ZipFile.Open(zipPath, FileMode.CreateNew, ZipFile.CompressionMethod.NoCompression);
                using (zip)
                {
                    zip.AddFile(logPath);
                }

                m_progressWnd.SetPercentDone(50);

                ObservableCollection<string> attahcment = new ObservableCollection<string>();
                attahcment.Add(zipPath);

                m_content = new EmailContent(LocaleSelector.Instance.Strings["ConnectLink_Support"], "", LocaleSelector.Instance.Strings["Support_Request"], attahcment);

                // Cancellation is checked only here, after the archive exists, so a cancelled run
                // still leaves the zip in the temp directory.
                return m_worker.CancellationPending;
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
