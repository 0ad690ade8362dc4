using System;
using System.IO;
using System.Linq;
using System.Threading;
using TaldaVo.ConnectLink.Common.Video;
using Xunit;

namespace TaldaVoConnectLinkCommon.Media.Tests
{
    public class TranscoderTests
    {
        [Fact]
        public void TranscodesClipsGrabsAFrameAndReadsMediaInfo()
        {
            string work = MediaTools.NewTempFolder();
            string source = MediaTools.MakeVideo(work, 3);
            // As the program sets it up: the tools folder and temp folder as settings.
            Transcoder.ToolPath = MediaTools.ToolsFolder();
            Transcoder.TempDirectoryBase = work;
            using (var transcoder = new Transcoder())
            {
                int lastProgress = -1;
                transcoder.OnTranscoderProgress += (s, pct) => lastProgress = pct;

                string dvd = Path.Combine(work, "dvd.mpg");
                Assert.Equal(0, transcoder.Transcode(source, dvd, Transcoder.FormatType.DVD_NTSC));
                Assert.Equal(100, lastProgress);
                Assert.Equal(Transcoder.FormatType.DVD_NTSC, transcoder.GetFormatType(dvd));

                string clip = Path.Combine(work, "clip.mp4");
                var done = new AutoResetEvent(false);
                var result = default(Transcoder.TranscodeResult);
                transcoder.OnTranscodeAsyncComplete += (s, r) => { result = r; done.Set(); };
                transcoder.ClipVideoAsync(source, clip, 1, 1.5, Transcoder.TranscodeAudioMode.RemoveAudio);
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
                Assert.Equal(0, result.ReturnCode);
                Assert.Equal(clip, result.OutputFile);
                Assert.InRange(transcoder.GetDuration(clip).TotalSeconds, 1.0, 2.0);

                string frame = Path.Combine(work, "frame.jpg");
                Assert.Equal(0, transcoder.CreateImageFromVideo(source, frame, 1));
                Assert.True(new FileInfo(frame).Length > 0);

                Transcoder.MediaInfo info = transcoder.GetMediaInfo(source);
                Assert.Equal(Transcoder.MediaFileType.MOV, info.FileType);
                Assert.InRange(info.Duration.Value.TotalSeconds, 2.9, 3.1);
                Transcoder.StreamInfo video = info.Streams.Single(s => s.StreamType == Transcoder.StreamType.Video);
                Assert.Equal(Transcoder.FormatType.MPEG4, video.FormatType);
                Assert.Equal("320x240", video.VideoInfo.ImageSize.ToString());
                Assert.Equal(25.0, video.VideoInfo.FramesPerSecond);
                Transcoder.StreamInfo audio = info.Streams.Single(s => s.StreamType == Transcoder.StreamType.Audio);
                Assert.Equal(44100, audio.AudioInfo.SamplingRate_Hz);

                var clipInfo = new VideoFileInfo(transcoder.GetMediaInfo(clip), clip, 1);
                Assert.Single(clipInfo.VideoStreams);
                Assert.Empty(clipInfo.AudioStreams);
            }
        }

        [Fact]
        public void ReadsTheSizeOfAFullHdVideo()
        {
            string work = MediaTools.NewTempFolder();
            string source = MediaTools.MakeVideo(work, 1, "1920x1080");
            using (var transcoder = new Transcoder(MediaTools.ToolsFolder(), work))
            {
                Transcoder.StreamInfo video = transcoder.GetMediaInfo(source).Streams.Single(s => s.StreamType == Transcoder.StreamType.Video);
                Assert.Equal("1920x1080", video.VideoInfo.ImageSize.ToString());
            }
        }

        [Fact]
        public void FailedOrUnsupportedTranscodesThrow()
        {
            string work = MediaTools.NewTempFolder();
            string source = MediaTools.MakeVideo(work, 1);
            using (var transcoder = new Transcoder(MediaTools.ToolsFolder(), work))
            {
                Assert.Throws<NotSupportedException>(() => transcoder.Transcode(source, Path.Combine(work, "a.mp3"), Transcoder.FormatType.MP3_Audio));
                var failed = Assert.Throws<Exception>(() => transcoder.Transcode(Path.Combine(work, "missing.mp4"), Path.Combine(work, "b.mpg"), Transcoder.FormatType.MPEG2));
                Assert.Contains("missing.mp4", failed.Message);
            }
        }
    }
}
