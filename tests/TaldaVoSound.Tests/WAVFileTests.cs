using System;
using System.IO;
using System.Text;
using System.Threading;
using TaldaVo.Sound;
using Xunit;

namespace TaldaVoSound.Tests
{
    public class WAVFileTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "wavtests-" + Guid.NewGuid());

        public WAVFileTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        // Writes a PCM WAV by hand, with a LIST chunk before the data as many writers leave.
        private string Write(string name, short channels, int rate, short bits, int[] samples)
        {
            string path = Path.Combine(m_dir, name);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                int bytes = bits / 8;
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(0); w.Write(Encoding.ASCII.GetBytes("WAVE"));
                w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write(channels);
                w.Write(rate); w.Write(rate * channels * bytes); w.Write((short)(channels * bytes)); w.Write(bits);
                w.Write(Encoding.ASCII.GetBytes("LIST")); w.Write(3); w.Write(new byte[4]);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples.Length * bytes);
                foreach (int s in samples)
                {
                    if (bytes == 1) w.Write((byte)(s + 128)); else w.Write((short)s);
                }
            }
            return path;
        }

        private static int[] Fill(int count, int value)
        {
            int[] samples = new int[count];
            for (int i = 0; i < count; i++) samples[i] = value;
            return samples;
        }

        private static short[] ReadMono16(string path, out int rate)
        {
            byte[] b = File.ReadAllBytes(path);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(b, 0, 4));
            Assert.Equal(1, BitConverter.ToInt16(b, 22));
            rate = BitConverter.ToInt32(b, 24);
            int size = BitConverter.ToInt32(b, 40);
            Assert.Equal(b.Length - 44, size);
            short[] samples = new short[size / 2];
            for (int i = 0; i < samples.Length; i++) samples[i] = BitConverter.ToInt16(b, 44 + 2 * i);
            return samples;
        }

        private bool Merge(WAVFile.WAVFileToMerge[] files, string output, WAVAsyncReporter reporter, int wait = 5000)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            reporter.OnComplete += s => done.Set();
            WAVFile.MergeAudioFilesAsync(files, output, m_dir, reporter);
            return done.WaitOne(wait);
        }

        private static WAVFile.WAVFileToMerge Part(string file, WAVFile.WAVMergeMode mode, int delay)
        {
            WAVFile.WAVFileToMerge part = new WAVFile.WAVFileToMerge();
            part.Filename = file;
            part.MergeMode = mode;
            part.StartDelayOffsetInMilliseconds = delay;
            return part;
        }

        [Fact]
        public void Recording_is_added_or_written_over_the_track_at_its_start_time()
        {
            // As the video editor mixes: the extracted track first, the recording at 25 ms (200 frames at 8 kHz).
            string track = Write("track.wav", 1, 8000, 16, Fill(1000, 1000));
            string voice = Write("voice.wav", 1, 8000, 16, Fill(1000, 32000));
            foreach (WAVFile.WAVMergeMode mode in new[] { WAVFile.WAVMergeMode.Additive, WAVFile.WAVMergeMode.Overwrite })
            {
                string output = Path.Combine(m_dir, mode + ".wav");
                int lastPercent = 0;
                WAVAsyncReporter reporter = new WAVAsyncReporter();
                reporter.OnProgress += (s, p) => lastPercent = p;
                Assert.True(Merge(new[] { Part(track, WAVFile.WAVMergeMode.Additive, 0), Part(voice, mode, 25) }, output, reporter));

                int rate;
                short[] mixed = ReadMono16(output, out rate);
                Assert.Equal(8000, rate);
                Assert.Equal(1200, mixed.Length);
                Assert.Equal(1000, mixed[199]);
                // 1000 + 32000 clips at full scale.
                Assert.Equal(mode == WAVFile.WAVMergeMode.Additive ? 32767 : 32000, mixed[200]);
                Assert.Equal(mode == WAVFile.WAVMergeMode.Additive ? 32767 : 32000, mixed[999]);
                Assert.Equal(32000, mixed[1000]);
                Assert.Equal(100, lastPercent);
            }
        }

        [Fact]
        public void Other_rates_channels_and_widths_are_converted_to_the_first_files_format()
        {
            string track = Write("track.wav", 1, 8000, 16, Fill(800, 0));
            // 8-bit stereo at 16 kHz: left 64, right 0, averaged to 32 (of 128), i.e. 8192 of 32768.
            int[] stereo = new int[3200];
            for (int i = 0; i < stereo.Length; i += 2) stereo[i] = 64;
            string voice = Write("voice.wav", 2, 16000, 8, stereo);
            string output = Path.Combine(m_dir, "out.wav");

            Assert.True(Merge(new[] { Part(track, WAVFile.WAVMergeMode.Additive, 0), Part(voice, WAVFile.WAVMergeMode.Additive, 50) }, output, new WAVAsyncReporter()));

            int rate;
            short[] mixed = ReadMono16(output, out rate);
            Assert.Equal(1200, mixed.Length);
            Assert.Equal(0, mixed[399]);
            Assert.Equal(8192, mixed[400]);
            Assert.Equal(8192, mixed[1199]);
        }

        [Fact]
        public void A_cancelled_or_failed_merge_neither_completes_nor_leaves_output()
        {
            string track = Write("track.wav", 1, 8000, 16, Fill(100000, 1));
            string notWav = Path.Combine(m_dir, "note.txt");
            File.WriteAllText(notWav, "not a wave file");
            string output = Path.Combine(m_dir, "out.wav");

            WAVAsyncReporter cancelled = new WAVAsyncReporter();
            cancelled.Cancel = true;
            Assert.False(Merge(new[] { Part(track, WAVFile.WAVMergeMode.Additive, 0) }, output, cancelled, 500));
            Assert.False(Merge(new[] { Part(track, WAVFile.WAVMergeMode.Additive, 0), Part(notWav, WAVFile.WAVMergeMode.Additive, 0) }, output, new WAVAsyncReporter(), 500));

            Assert.False(File.Exists(output));
            Assert.Single(Directory.GetFiles(m_dir, "*.wav"));
        }
    }
}
