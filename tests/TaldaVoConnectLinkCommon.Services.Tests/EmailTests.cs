using System;
using System.IO;
using System.Linq;
using System.Threading;
using TaldaVo.ConnectLink.Common.Email;
using TaldaVo.ConnectLink.Common.Locale;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Services.Tests
{
    [Collection("Servers")]
    public class EmailTests
    {
        private readonly Servers mServers;

        public EmailTests(Servers servers)
        {
            mServers = servers;
        }

        private static EmailMessage.SendCompleteEventArgs Send(EmailSettings settings, EmailContent content)
        {
            EmailMessage.SendCompleteEventArgs result = null;
            var done = new ManualResetEventSlim();
            var message = new EmailMessage();
            message.SendComplete += (sender, e) => { result = (EmailMessage.SendCompleteEventArgs)e; done.Set(); };
            message.Send(settings, content, null);
            Assert.True(done.Wait(20000), "send did not end");
            return result;
        }

        [Fact]
        public void SendEmailWithAttachment()
        {
            var settings = new EmailSettings(Servers.SmtpPort, "127.0.0.1", false, "hq@hq.example", "wrong", "hq@hq.example");
            string report = mServers.NewFile("report.pdf", 40000);
            var content = new EmailContent("mia@hq.example; bo@hq.example", "Your report", "Inspection 12", new[] { report });
            Assert.Equal(LocaleSelector.GetValue("Email_Authorization"), Send(settings, content).Result);

            settings.Password = "mail-pass";
            var sent = Send(settings, content);
            Assert.True(sent.Success, sent.Result);
            var mail = mServers.Smtp.Messages.Single();
            Assert.Equal(new[] { "mia@hq.example", "bo@hq.example" }, mail.To);
            Assert.Equal("Inspection 12", mail.Subject);
            Assert.Equal(File.ReadAllBytes(report), mail.Attachments["report.pdf"]);

            // Nothing is sent without settings, a recipient or an existing attachment.
            Assert.Equal(LocaleSelector.GetValue("Email_Setup"), Send(new EmailSettings(), new EmailContent("mia@hq.example")).Result);
            Assert.Equal(LocaleSelector.GetValue("Email_NoRecipient"), Send(settings, new EmailContent("", "b", "s", null)).Result);
            Assert.False(Send(settings, new EmailContent("mia@hq.example", "b", "s", new[] { report + ".gone" })).Success);
            Assert.Single(mServers.Smtp.Messages);
        }
    }
}
