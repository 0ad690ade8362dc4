using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using TaldaVo.ConnectLink.Common.Locale;

namespace TaldaVo.ConnectLink.Common.Email
{
    /// <summary>
    /// Sends one message as the settings say: Send hands it to the mail server (Smtp, Gmail) or,
    /// for the user's mail program (Default), opens it there; Open always opens it in the mail
    /// program as an unsent draft (an .eml file with X-Unsent), so the user can edit it first.
    /// SendComplete reports the outcome once, with SendCompleteEventArgs.
    /// </summary>
    public class EmailMessage
    {
        /// <summary>
        /// The largest attachment that is sent through a mail server.
        /// </summary>
        public const long MaxAttachmentSize = 5 * 1024 * 1024;

        /// <summary>
        /// The Result of a send that CancelSend stopped.
        /// </summary>
        public const string Cancelled = "CANCELLED";

        private SmtpClient mClient;

        public event EventHandler SendComplete;

        /// <summary>
        /// The outcome of a send: Result is the message to show, or Cancelled.
        /// </summary>
        public class SendCompleteEventArgs : EventArgs
        {
            public SendCompleteEventArgs(bool success, string result)
            {
                Success = success;
                Result = result;
            }

            public bool Success { get; private set; }
            public string Result { get; private set; }
        }

        /// <summary>
        /// Sends the message; owner is the window that asked for it.
        /// </summary>
        public void Send(EmailSettings settings, EmailContent content, object owner)
        {
            if (settings != null && settings.Type == EmailType.Default)
            {
                Open(settings, content, owner);
                return;
            }

            MailMessage message;
            string error = Compose(settings, content, true, out message);
            if (error != null)
            {
                OnSendComplete(false, error);
                return;
            }

            var client = new SmtpClient(settings.Server, settings.Port) { EnableSsl = settings.Ssl };
            if (!string.IsNullOrEmpty(settings.UserName))
                client.Credentials = new NetworkCredential(settings.UserName, settings.Password);
            client.SendCompleted += (sender, e) =>
            {
                message.Dispose();
                client.Dispose();
                mClient = null;
                if (e.Cancelled)
                    OnSendComplete(false, Cancelled);
                else if (e.Error != null)
                    OnSendComplete(false, DescribeError(e.Error));
                else
                    OnSendComplete(true, LocaleSelector.GetValue("Email_Success"));
            };
            mClient = client;
            try
            {
                client.SendAsync(message, null);
            }
            catch (Exception ex)
            {
                mClient = null;
                message.Dispose();
                client.Dispose();
                OnSendComplete(false, DescribeError(ex));
            }
        }

        /// <summary>
        /// Opens the message in the user's mail program as a draft.
        /// </summary>
        public void Open(EmailSettings settings, EmailContent content, object owner)
        {
            MailMessage message;
            string error = Compose(settings, content, false, out message);
            if (error != null)
            {
                OnSendComplete(false, error);
                return;
            }

            try
            {
                string folder = Path.Combine(Utilities.GetAppTempDirectoryPath(), "Mail", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                message.Headers.Add("X-Unsent", "1");
                using (var writer = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = folder })
                    writer.Send(message);
                string draft = Path.Combine(folder, "Draft.eml");
                File.Move(Directory.GetFiles(folder).Single(), draft);
                Process.Start(new ProcessStartInfo(draft));
                OnSendComplete(true, LocaleSelector.GetValue("Email_Opened"));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                OnSendComplete(false, LocaleSelector.GetValue("Email_FailOpen"));
            }
            finally
            {
                message.Dispose();
            }
        }

        /// <summary>
        /// Stops a send that is still under way; SendComplete then reports Cancelled.
        /// </summary>
        public void CancelSend()
        {
            SmtpClient client = mClient;
            if (client != null)
                client.SendAsyncCancel();
        }

        /// <summary>
        /// Builds the message, or returns why it cannot be sent: settings not configured, no or a
        /// bad recipient (only when sending), a missing or (when sending) too large attachment.
        /// </summary>
        private static string Compose(EmailSettings settings, EmailContent content, bool sending, out MailMessage message)
        {
            message = null;
            if (settings == null || !settings.IsConfigured)
                return LocaleSelector.GetValue("Email_Setup");

            string[] recipients = (content.To ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(r => r.Trim()).Where(r => r.Length > 0).ToArray();
            if (sending && recipients.Length == 0)
                return LocaleSelector.GetValue("Email_NoRecipient");

            foreach (string path in content.Attachments)
            {
                if (!File.Exists(path))
                    return string.Format(LocaleSelector.GetValue("Email_FileMissing"), path);
                if (sending && new FileInfo(path).Length > MaxAttachmentSize)
                    return LocaleSelector.GetValue("Email_AttachmentTooBig");
            }

            var mail = new MailMessage { From = new MailAddress(settings.EmailAddress), Subject = content.Subject, Body = content.Body };
            try
            {
                foreach (string recipient in recipients)
                {
                    try
                    {
                        mail.To.Add(new MailAddress(recipient));
                    }
                    catch (FormatException)
                    {
                        // A name that is no address is left for the user to resolve in a draft.
                        if (sending)
                            return LocaleSelector.GetValue("Invalid_Email");
                    }
                }
                foreach (string path in content.Attachments)
                    mail.Attachments.Add(new Attachment(path));
                message = mail;
                return null;
            }
            finally
            {
                if (message == null)
                    mail.Dispose();
            }
        }

        private static string DescribeError(Exception error)
        {
            var smtp = error as SmtpException;
            if (smtp != null && (smtp.StatusCode == SmtpStatusCode.ClientNotPermitted || (int)smtp.StatusCode == 535))
                return LocaleSelector.GetValue("Email_Authorization");
            if (error.GetBaseException() is SocketException)
                return LocaleSelector.GetValue("No_Internet");
            return error.GetBaseException().Message;
        }

        private void OnSendComplete(bool success, string result)
        {
            EventHandler handler = SendComplete;
            if (handler != null)
                handler(this, new SendCompleteEventArgs(success, result));
        }
    }
}
