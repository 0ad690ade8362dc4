using System.Collections.Generic;
using TaldaVo.ConnectLink.Common.Locale;

namespace TaldaVo.ConnectLink.Common.Email
{
    /// <summary>
    /// One message to send: recipients (separated by ',' or ';'), subject, body and the paths of
    /// the files to attach.
    /// </summary>
    public class EmailContent
    {
        /// <summary>
        /// The test message of the settings page, sent to the given address.
        /// </summary>
        public EmailContent(string to)
            : this(to, LocaleSelector.GetValue("Default_Body"), LocaleSelector.GetValue("Default_Subject"), null)
        {
        }

        public EmailContent(string to, string body, string subject, IEnumerable<string> attachments)
        {
            To = to ?? string.Empty;
            Body = body ?? string.Empty;
            Subject = subject ?? string.Empty;
            Attachments = attachments != null ? new List<string>(attachments) : new List<string>();
        }

        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> Attachments { get; private set; }
    }
}
