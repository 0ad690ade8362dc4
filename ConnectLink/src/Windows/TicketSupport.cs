using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.VisualBasic;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Services.Rest;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Trouble tickets and feature requests to the support service (OtrsTicket, OtrsFeature at
    /// Utilities.OtrsServiceAddress): the user describes the problem, and the ticket carries the error,
    /// the job's folder and the program's log file.
    /// </summary>
    public static class TicketSupport
    {
        public static void SendTroubleTicket(Window owner)
        {
            SendTroubleTicket(owner, null, null);
        }

        public static void SendTroubleTicket(Window owner, TroubleShootingCategory category)
        {
            SendTroubleTicket(owner, null, null, category);
        }

        public static void SendTroubleTicket(Window owner, Exception ex)
        {
            SendTroubleTicket(owner, ex, null);
        }

        public static void SendTroubleTicket(Window owner, Exception ex, Job job, TroubleShootingCategory category = TroubleShootingCategory.None)
        {
            string description = Interaction.InputBox(LocaleSelector.GetValue("BugDescription"), LocaleSelector.GetValue("UploadBugWindowTitle"));
            if (string.IsNullOrEmpty(description) && ex == null)
            {
                return;
            }

            string log = Directory.Exists(Utilities.LoggingPath)
                ? Path.Combine(Utilities.LoggingPath, Properties.Settings.Default.LogFileName)
                : null;
            var ticket = new Ticket(UserName(), description, category == TroubleShootingCategory.None ? "HQ" : category.ToString(),
                                    ex != null ? ex.ToString() : null, log != null && File.Exists(log) ? log : null);
            if (job != null)
            {
                ticket.AdditionalData = new Dictionary<string, string> { { "JobFolder", job.AbsoluteFolderPath } };
            }

            var service = new OtrsTicket();
            Send(owner, service, () => service.SendAsync(ticket, CultureInfo.CurrentUICulture.Name));
        }

        public static void SendFeatureRequest(Window owner)
        {
            string description = Interaction.InputBox(LocaleSelector.GetValue("BugDescription"), LocaleSelector.GetValue("FeatureRequest"));
            if (string.IsNullOrEmpty(description))
            {
                return;
            }
            var service = new OtrsFeature();
            Send(owner, service, () => service.SendAsync(new Feature(UserName(), "HQ", description, null), CultureInfo.CurrentUICulture.Name));
        }

        private static string UserName()
        {
            var registration = AppLauncher.Instance != null ? AppLauncher.Instance.Registration : null;
            return registration != null && registration.Contact != null ? registration.Contact.EmailAddress : string.Empty;
        }

        /// <summary>The answer of the service is shown to the user on the owner's thread.</summary>
        private static void Send(Window owner, RestServiceBase service, Func<ITask> start)
        {
            var dispatcher = owner != null ? owner.Dispatcher : Application.Current.Dispatcher;
            service.ProgressReport += (sender, args) =>
            {
                if (args.Status != ProgressStatus.Success && args.Status != ProgressStatus.Error)
                {
                    return;
                }
                string title = args.Status == ProgressStatus.Success ? "Success" : "Error";
                dispatcher.BeginInvoke(new Action(() => Alert.ShowMessage(owner, title, LocaleSelector.GetValue("UploadBugWindowTitle"))));
            };
            start();
        }
    }
}
