using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using GalberixConnect;
using HqSupportServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaldaVo.ConnectLink.Common.Services.Tests
{
    /// <summary>
    /// Points the user folders at a fresh folder (settings database) and starts the stand-in
    /// servers at the addresses of App.config: registration and updates, OTRS and rapid reports,
    /// GALBERIX Connect, and an SMTP receiver.
    /// </summary>
    public sealed class Servers : IDisposable
    {
        public const string RapidReportAddress = "http://127.0.0.1:12932/rapid/";
        public const int SmtpPort = 12934;
        public static readonly Guid FirstReportJob = Guid.NewGuid();

        public readonly string Root = Path.Combine(Path.GetTempPath(), "clservices-tests-" + Guid.NewGuid().ToString("N"));
        public readonly RegistrationServer Registration;
        public readonly OtrsServer Otrs;
        public readonly RapidReportServer RapidReports;
        public readonly ConnectServer Connect;
        public readonly SmtpReceiver Smtp;

        public Servers()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("HOME", Root);
            Directory.CreateDirectory(Path.Combine(Root, "server", "updates", "HQ"));
            File.WriteAllText(Path.Combine(Root, "server", "products.xml"),
                "<Registration><ProductCategory name=\"Inspection\" abbr=\"INS\">" +
                "<ProductType name=\"HQ Camera\" model=\"HQ\" serial_format=\"^[0-9]{8}$\" has_software=\"true\">" +
                "<ValidGroups><Group name=\"betatester\" /></ValidGroups></ProductType></ProductCategory></Registration>");
            // Mono's System.Web puts its own configuration in place of the test's (App.config) the
            // first time it is used in a domain other than the first; the clients need the test's.
            FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            Assert.NotEmpty(ConfigurationManager.AppSettings);
            object config = system.GetValue(null);
            HttpUtility.UrlEncode("a b");
            system.SetValue(null, config);
            // The support clients name the program that runs them (the entry assembly); a test
            // domain has none until one is run in it.
            if (Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(OtrsServer).Assembly.Location);
            Utilities.LoadSystemData();

            Registration = new RegistrationServer("http://127.0.0.1:12931/", Path.Combine(Root, "server"));
            Registration.Start();
            // The update check allows the server two seconds; the first request also pays for loading
            // and compiling the HTTP code on both sides.
            new System.Net.WebClient().UploadString(Utilities.SoftwareUpdaterDefaultAddress, "product=");
            Otrs = new OtrsServer("http://127.0.0.1:12932/otrs/Service/");
            Otrs.Start();
            RapidReports = new RapidReportServer(RapidReportAddress, "rr@hq.example", "rr-pass", new[]
            {
                new RapidReportServer.ReportJob { Uuid = FirstReportJob, Name = "Main St sewer" },
                new RapidReportServer.ReportJob { Uuid = Guid.NewGuid(), Name = "Elm St lateral" }
            });
            RapidReports.Start();
            Connect = new ConnectServer("inspector@hq.example", "connect-pass", Path.Combine(Root, "connect"));
            Connect.Start("http://127.0.0.1:12933/Connect/");
            Smtp = new SmtpReceiver(SmtpPort, "hq@hq.example", "mail-pass");
            Smtp.Start();
        }

        public string NewFile(string name, int size)
        {
            string path = Path.Combine(Root, name);
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public void Dispose()
        {
            Registration.Dispose();
            Otrs.Dispose();
            RapidReports.Dispose();
            Connect.Dispose();
            Smtp.Dispose();
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("Servers")]
    public class ServersCollection : ICollectionFixture<Servers>
    {
    }
}
