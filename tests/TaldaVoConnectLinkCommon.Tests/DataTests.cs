using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TaldaVo.ConnectLink.Common.ActionHistory;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.FaultCodes;
using TaldaVo.ConnectLink.Common.Locale;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Tests
{
    public class DataTests : TestBase
    {
        [Fact]
        public void LookUpFormatAndLoadLocale()
        {
            string folder = TestEnvironment.NewFolder("locale");
            File.WriteAllText(Path.Combine(folder, "de-de.xml"),
                "<LocaleDatabase><Locale Language=\"de\" Region=\"de\" FullName=\"Deutsch\">" +
                "<Text Name=\"GenericJobTitle\" Value=\"Auftrag\" />" +
                "<Text Name=\"JobReportableError_MediaNotFound\" Value=\"Medium fehlt: {0}\" /></Locale></LocaleDatabase>");
            LocaleSelector locale = LocaleSelector.Instance;
            Assert.Equal("Video Capture Job", LocaleSelector.GetValue("GenericJobTitle"));

            locale.LoadDataPath(folder);
            try
            {
                Assert.True(locale.SetLocaleByFullName("Deutsch"));
                Assert.Equal("Auftrag", LocaleSelector.GetValue("GenericJobTitle"));
                Assert.Equal("Medium fehlt: a.jpg", LocaleSelector.FormatString("JobReportableError_MediaNotFound", "a.jpg"));
                // Keys the translation lacks fall back to English, unknown keys to themselves.
                Assert.Equal("Loading Jobs...", LocaleSelector.GetValue("LoadingJobs"));
                Assert.Equal("NoSuchKey", LocaleSelector.GetValue("NoSuchKey"));
            }
            finally
            {
                locale.Locale = locale.DefaultLocale;
            }
            Assert.Equal("Video Capture Job", LocaleSelector.GetValue("GenericJobTitle"));
        }

        [Fact]
        public void RecordAndWriteActionHistory()
        {
            string file = Path.Combine(TestEnvironment.NewFolder("history"), "actions.xml");
            var history = new ActionHistory.ActionHistory();
            history.CreateNewJob("Job A", "/jobs/a");
            history.CreateSaveJob("Job A");
            Assert.Equal(ActionType.Save, history.History[0].LogType);

            history.WriteHistory(file);
            history.WriteHistory(file);

            // Each write adds the new entries in front of those already in the file.
            var list = (ActionList)new System.Xml.Serialization.XmlSerializer(typeof(ActionList)).Deserialize(File.OpenRead(file));
            Assert.Equal(2, list.CreateJobCount);
            Assert.Equal(4, list.List.Count);
        }

        [Fact]
        public void ReadFaultCodes()
        {
            var manager = new FaultCodeManager(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FaultCodes", "en_MSCC4.xml"));

            FaultSubCode crack = manager.FindMatchingFault(new Dictionary<string, object> { { "Code", "CC" } });
            Assert.Equal("C", crack.MajorCode);
            Assert.Equal("Crack: Circumferential", crack.Description);
            Assert.True(crack.Attributes.ContainsKey("ClockFrom"));
            // A code without sub-codes stands under its own value.
            Assert.Equal("Water level", manager.FindMatchingFault(new Dictionary<string, object> { { "Code", "WL" } }).Description);
            Assert.Null(manager.FindMatchingFault(new Dictionary<string, object> { { "Code", "ZZ" } }));
        }

        [Fact]
        public void DefinitionFileWithACommentAmongSubCodesLoads()
        {
            string file = Path.Combine(TestEnvironment.NewFolder("faultcodes"), "codes.xml");
            File.WriteAllText(file, "<SewerCodes><Code Value=\"C\" Description=\"Crack\" Group=\"Structural\">" +
                "<!-- Circumferential cracks first -->" +
                "<SubCode Value=\"C\" Description=\"Circumferential\" /></Code></SewerCodes>");

            var manager = new FaultCodeManager(file);

            FaultSubCode crack = manager.FindMatchingFault(new Dictionary<string, object> { { "Code", "CC" } });
            Assert.NotNull(crack);
            Assert.Equal("Crack: Circumferential", crack.Description);
        }

        [Fact]
        public void ParseLocatorDataLog()
        {
            string folder = TestEnvironment.NewFolder("maplog");
            string log = Path.Combine(folder, "locator.log");
            File.WriteAllLines(log, new[]
            {
                "$SEEKT,HEAD,120000,20240305,RD8200,SN123*00",
                "$GPGGA,120000,51.5,N,0.12,W*00$GPSIG,SIG,33000,DEPCM,120.5*00$GPZDA,120001,05,03,2024*00",
                "$GPSIG,SIG,512,DEPCM,80*00",
                "$GPGGA,120002,51.6,N,0.13,W*00",
                "$SEEKT,EOF*00"
            });

            var file = new MapDataFile(log);
            Assert.Equal("RD8200", file.MapData.Product);
            Assert.Equal(new DateTime(2024, 3, 5, 12, 0, 0), file.MapData.StartTime);
            // Lines without a position fix are dropped.
            Assert.Equal(2, file.MapData.DataPoints.Count);
            DataPoint first = file.MapData.DataPoints[0];
            Assert.Equal(33000, first.Signal.Frequency);
            Assert.Equal(120.5f, first.Signal.DepthCM);
            Assert.Equal(new DateTime(2024, 3, 5, 12, 0, 1), file.MapData.EndTime);

            string json = Path.Combine(folder, "map.js");
            Assert.True(file.ParseToLocalJson(json));
            string text = File.ReadAllText(json);
            Assert.StartsWith("var features = [", text);
            Assert.Contains("51.6", text);
        }

        [Fact]
        public void ReadFrameDistanceFile()
        {
            string file = Path.Combine(TestEnvironment.NewFolder("frames"), "video.xml");
            var frames = new[] { "10:100", "20:150.5", "40:90" }.Select(f => new VideoFrame
            {
                FrameNumberString = f.Split(':')[0],
                FrameTypeString = "I",
                CountString = f.Split(':')[1]
            }).ToList();
            Assert.True(VideoDataFile.CreateDataFile(new ReadOnlyCollection<VideoFrame>(frames), file, false));

            var data = new VideoDataFile(file);
            data.Load();
            // A frame takes the count of the last frame at or before it.
            Assert.Equal(150.5, data.GetCount(25));
            Assert.Equal(100, data.GetCount(10));
            Assert.Equal(0, data.GetCount(5));
            double min, max;
            data.GetCountRange(out min, out max);
            Assert.Equal(90, min);
            Assert.Equal(150.5, max);
        }

        [Fact]
        public void RenumberFramesFromZero()
        {
            string file = Path.Combine(TestEnvironment.NewFolder("frames"), "clip.xml");
            var frames = new[] { "0:50", "10:60", "20:70" }.Select(f => new VideoFrame
            {
                FrameNumberString = f.Split(':')[0],
                FrameTypeString = "I",
                CountString = f.Split(':')[1]
            }).ToList();
            Assert.True(VideoDataFile.CreateDataFile(new ReadOnlyCollection<VideoFrame>(frames), file, true));

            var data = new VideoDataFile(file);
            data.Load();
            Assert.Equal(new[] { 0, 10, 20 }, data.Frames.Select(f => f.FrameNumber));
        }

        [Fact]
        public void LoadShortFrameFileWithStrayNamespace()
        {
            string file = Path.Combine(TestEnvironment.NewFolder("frames"), "cam.xml");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><video xmlns=\"www.taldavo.com\"><frame frameNo=\"10\" frameType=\"I\" count=\"120.5\" /></video>");

            var data = new VideoDataFile(file);
            data.Load();
            Assert.Equal(120.5, data.GetCount(10));
        }

        [Fact]
        public void ParseLocatorDataLogUnderCommaCulture()
        {
            string log = Path.Combine(TestEnvironment.NewFolder("maplog"), "locator.log");
            File.WriteAllLines(log, new[] { "$GPGGA,120000,51.5,N,0.12,W*00$GPSIG,SIG,33000,DEPCM,120.5*00" });

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(120.5f, new MapDataFile(log).MapData.DataPoints.Single().Signal.DepthCM);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
