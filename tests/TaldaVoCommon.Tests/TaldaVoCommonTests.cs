using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using Microsoft.CSharp;
using TaldaVo.Common;
using Xunit;

namespace TaldaVoCommon.Tests
{
    public class TaldaVoCommonTests
    {
        private static string CaptureLog(Action action)
        {
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                action();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return log.ToString();
        }

        private static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "tvc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ClassLoggerEntryReachesTheLog()
        {
            var log = CaptureLog(() => new ClassLogger(LoggingLibrary.UploadService, "QueueManager")
                .CreateLogEntry(ErrorSeverity.Warning, "Start", "developer text", "user text"));

            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\tWarning\tUploadService\tQueueManager\tStart\tdeveloper text\tuser text", log);

            var error = new InvalidOperationException("boom");
            log = CaptureLog(() => new ClassLogger(LoggingLibrary.Common, "C").CreateLogEntry(error, "M", "failed"));
            Assert.Contains("\tError\tCommon\tC\tM\tfailed\tfailed\tSystem.InvalidOperationException: boom", log);
        }

        [Fact]
        public void InvalidValuesAreReportedAndLogged()
        {
            string log = null;
            log = CaptureLog(() => Assert.Throws<ArgumentNullException>(
                () => GeneralUtilities.VerifyStringNotNullOrBlank("", "userName", LoggingLibrary.Common)));
            Assert.Contains("The string 'userName' cannot be null or blank.\tA programming error occurred.", log);
            Assert.Throws<ArgumentException>(() => GeneralUtilities.VerifyIsValidEnum((TimeUnits)42, "units", LoggingLibrary.Common));

            var result = new ValidationResult("Job");
            Assert.Equal(ValidationStatus.Valid, result.ValidationResults);
            result.AddError(new ValidationError("Count", "12", "Count is too large.", "10", "1"));
            Assert.True(result.IsInvalid);
            Assert.Equal(ValidationStatus.NotValid, result.ValidationResults);
            Assert.Equal("Count is too large.\n", result.ToString());
            Assert.Equal("The value of 'Count' is invalid: 12.  It must be between 1 and 10.", result.Errors[0].DeveloperMessage);
        }

        [Fact]
        public void ObjectSurvivesSerialisationToBytes()
        {
            var result = new ValidationResult("Job", "job 7");
            result.AddError(new ValidationError("Name", null, "A name is needed."));

            var copy = (ValidationResult)GeneralUtilities.DeserializeObjectFromByteArray(GeneralUtilities.SerializeObjectToByteArray(result));

            Assert.Equal("Job", copy.ObjectName);
            Assert.Equal("job 7", copy.ObjectDescriptor);
            Assert.Equal("A name is needed.", copy.Errors.Single().UserMessage);
            Assert.Null(GeneralUtilities.DeserializeObjectFromByteArray(null));
        }

        [Fact]
        public void ZipFileWritesAnArchiveThatPackagingReadsBack()
        {
            var dir = NewTempDir();
            File.WriteAllText(Path.Combine(dir, "app.log"), "log text");
            Directory.CreateDirectory(Path.Combine(dir, "logs", "old"));
            File.WriteAllText(Path.Combine(dir, "logs", "a.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "logs", "old", "b.txt"), "b");
            var zipPath = Path.Combine(dir, "out.zip");

            var zip = ZipFile.Open(zipPath, FileMode.CreateNew, ZipFile.CompressionMethod.NormalCompression);
            zip.AddFile(Path.Combine(dir, "app.log"));
            zip.AddFolder(Path.Combine(dir, "logs"), ZipFile.CompressionMethod.NoCompression);
            zip.Close();

            using (var package = Package.Open(zipPath, FileMode.Open, FileAccess.Read))
            {
                Func<string, string> read = name =>
                    new StreamReader(package.GetPart(new Uri(name, UriKind.Relative)).GetStream()).ReadToEnd();
                Assert.Equal("log text", read("/app.log"));
                Assert.Equal("a", read("/logs/a.txt"));
                Assert.Equal("b", read("/logs/old/b.txt"));
            }
        }

        [Fact]
        public void PlugInLoaderLoadsMarkedPlugInsOnly()
        {
            var dir = NewTempDir();
            var path = Path.Combine(dir, "SamplePlugIn.dll");
            var options = new CompilerParameters(new[] { typeof(ClassLogger).Assembly.Location }, path);
            var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "using TaldaVo.Common; using TaldaVo.Common.Interfaces;" +
                "[assembly: TaldaVoPlugInAssembly]" +
                "[TaldaVoPlugIn((PluginType)0)] public class Reader : ITaldaVoPlugIn { public string Name { get { return \"Reader\"; } } }" +
                "public class NotAPlugIn : ITaldaVoPlugIn { public string Name { get { return \"Other\"; } } }");
            Assert.Empty(compiled.Errors);

            var loader = new TaldaVoAssemblyPlugInLoader();
            loader.LoadAssemblyTaldaVoPlugIns(path);

            Assert.Equal("Reader", loader.PlugIns.Single().Name);
            Assert.Throws<AssemblyLoadFailException>(() => loader.LoadAssemblyTaldaVoPlugIns(Path.Combine(dir, "missing.dll")));
            Assert.Empty(loader.PlugIns);
        }

        [Fact]
        public void FtpAgentUploadsAndReportsProgress()
        {
            var name = "tvc-" + Guid.NewGuid().ToString("N") + ".bin";
            var local = Path.Combine(NewTempDir(), name);
            var data = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(local, data);

            FtpAgent.FtpAgentTransferCompleteArgs result = null;
            long lastBytes = 0;
            var done = new ManualResetEvent(false);
            var agent = new FtpAgent("127.0.0.1", 21, "ftptest", "ftptest");
            agent.OnTransferProgress += (s, e) => { if (e.Status == FtpAgent.FtpAgentStatus.InProgress) lastBytes = e.BytesTransferred; };
            agent.OnTransferComplete += (s, e) => { result = e; done.Set(); };

            agent.UploadAsync(local, name, string.Empty, true);

            Assert.True(done.WaitOne(30000));
            Assert.Equal(FtpAgent.FtpAgentStatus.Complete, result.Status);
            Assert.Equal(data.Length, lastBytes);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine("/tmp/ftptest", name)));
            File.Delete(Path.Combine("/tmp/ftptest", name));

            done.Reset();
            var badAgent = new FtpAgent("127.0.0.1", 21, "ftptest", "wrong");
            badAgent.OnTransferComplete += (s, e) => { result = e; done.Set(); };
            badAgent.UploadAsync(local, name, string.Empty, true);
            Assert.True(done.WaitOne(30000));
            Assert.Equal(FtpAgent.FtpAgentStatus.Error, result.Status);
            Assert.NotNull(result.Exception);
        }
    }
}
