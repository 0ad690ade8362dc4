using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace TaldaVo.Sound
{
    /// <summary>
    /// Reads and writes PCM WAV files (8, 16, 24 or 32 bits, any channel count and rate) and
    /// merges several of them into one.
    /// </summary>
    public class WAVFile : IDisposable
    {
        public enum WAVMergeMode
        {
            /// <summary>The file's samples are added to what lies below them (clipped to full scale).</summary>
            Additive,
            /// <summary>The file's samples replace what lies below them, for the file's length.</summary>
            Overwrite
        }

        public struct WAVFileToMerge
        {
            public string Filename;
            public WAVMergeMode MergeMode;
            public int StartDelayOffsetInMilliseconds;
        }

        private const short WAVE_FORMAT_PCM = 1;
        private const short WAVE_FORMAT_EXTENSIBLE = unchecked((short)0xFFFE);
        private const int BlockFrames = 4096;

        private readonly FileStream m_stream;
        private short m_channels;
        private int m_sampleRate;
        private short m_bitsPerSample;
        private long m_dataOffset;
        private long m_frameCount;

        private int BlockAlign { get { return m_channels * (m_bitsPerSample / 8); } }

        private WAVFile(string fileName)
        {
            m_stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader reader = new BinaryReader(m_stream);
            if (ReadTag(reader) != "RIFF")
            {
                throw new InvalidDataException(fileName + " is not a RIFF file.");
            }
            reader.ReadInt32();
            if (ReadTag(reader) != "WAVE")
            {
                throw new InvalidDataException(fileName + " is not a WAVE file.");
            }

            // Chunks are walked until the data chunk; fmt must come before it.
            while (m_stream.Position + 8 <= m_stream.Length)
            {
                string tag = ReadTag(reader);
                long size = reader.ReadUInt32();
                long next = m_stream.Position + size + (size & 1);
                if (tag == "fmt ")
                {
                    short formatTag = reader.ReadInt16();
                    m_channels = reader.ReadInt16();
                    m_sampleRate = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt16();
                    m_bitsPerSample = reader.ReadInt16();
                    if ((formatTag != WAVE_FORMAT_PCM && formatTag != WAVE_FORMAT_EXTENSIBLE) || m_bitsPerSample % 8 != 0
                        || m_bitsPerSample == 0 || m_bitsPerSample > 32 || m_channels <= 0 || m_sampleRate <= 0)
                    {
                        throw new NotSupportedException(fileName + " is not a PCM WAV file.");
                    }
                }
                else if (tag == "data")
                {
                    if (m_channels == 0)
                    {
                        throw new InvalidDataException(fileName + " has no format chunk before its data.");
                    }
                    m_dataOffset = m_stream.Position;
                    // A writer that never closed its file leaves the size short or unset: the
                    // data then runs to the end of the file.
                    long available = m_stream.Length - m_dataOffset;
                    m_frameCount = Math.Min(size, available) / BlockAlign;
                    return;
                }
                m_stream.Position = next;
            }
            throw new InvalidDataException(fileName + " has no data chunk.");
        }

        private static string ReadTag(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        /// <summary>
        /// Reads count frames from frame first on, as samples from -1 to 1, channels interleaved.
        /// </summary>
        private double[] ReadFrames(long first, int count)
        {
            int bytesPerSample = m_bitsPerSample / 8;
            byte[] bytes = new byte[count * BlockAlign];
            m_stream.Position = m_dataOffset + first * BlockAlign;
            int read = 0;
            while (read < bytes.Length)
            {
                int n = m_stream.Read(bytes, read, bytes.Length - read);
                if (n == 0)
                {
                    break;
                }
                read += n;
            }

            double[] samples = new double[count * m_channels];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = DecodeSample(bytes, i * bytesPerSample, bytesPerSample);
            }
            return samples;
        }

        private static double DecodeSample(byte[] bytes, int offset, int bytesPerSample)
        {
            if (bytesPerSample == 1)
            {
                // 8-bit samples are unsigned around 128.
                return (bytes[offset] - 128) / 128.0;
            }
            int value = 0;
            for (int b = 0; b < bytesPerSample; b++)
            {
                value |= bytes[offset + b] << (8 * (b + 4 - bytesPerSample));
            }
            // value holds the sample in its top bits, so the sign is right for every width.
            return value / 2147483648.0;
        }

        private static void EncodeSample(double sample, byte[] bytes, int offset, int bytesPerSample)
        {
            double scale = Math.Pow(2, bytesPerSample * 8 - 1);
            long value = (long)Math.Round(sample * scale);
            value = Math.Max(-(long)scale, Math.Min((long)scale - 1, value));
            if (bytesPerSample == 1)
            {
                bytes[offset] = (byte)(value + 128);
                return;
            }
            for (int b = 0; b < bytesPerSample; b++)
            {
                bytes[offset + b] = (byte)(value >> (8 * b));
            }
        }

        private static void WriteHeader(BinaryWriter writer, short channels, int sampleRate, short bitsPerSample, long frames)
        {
            int blockAlign = channels * (bitsPerSample / 8);
            long dataSize = frames * blockAlign;
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write((uint)(36 + dataSize));
            writer.Write(Encoding.ASCII.GetBytes("WAVE"));
            writer.Write(Encoding.ASCII.GetBytes("fmt "));
            writer.Write(16);
            writer.Write(WAVE_FORMAT_PCM);
            writer.Write(channels);
            writer.Write(sampleRate);
            writer.Write(sampleRate * blockAlign);
            writer.Write((short)blockAlign);
            writer.Write(bitsPerSample);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write((uint)dataSize);
        }

        public void Dispose()
        {
            m_stream.Dispose();
        }

        /// <summary>
        /// Merges the files on a worker thread into outputFile, in the format of the first file.
        /// Each file starts at its delay and is added to, or overwrites, the files before it;
        /// other rates and channel counts are converted. The merge is written in tempDirectory
        /// and moved to outputFile when done. The reporter hears of progress and completion, and
        /// its Cancel stops the merge, leaving no output.
        /// </summary>
        public static void MergeAudioFilesAsync(WAVFileToMerge[] files, string outputFile, string tempDirectory, WAVAsyncReporter reporter)
        {
            Thread worker = new Thread(() =>
            {
                try
                {
                    if (MergeAudioFiles(files, outputFile, tempDirectory, reporter))
                    {
                        reporter.ReportComplete();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("WAVFile.MergeAudioFilesAsync failed: " + ex);
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        private static bool MergeAudioFiles(WAVFileToMerge[] files, string outputFile, string tempDirectory, WAVAsyncReporter reporter)
        {
            WAVFile[] sources = new WAVFile[files.Length];
            string tempFile = Path.Combine(tempDirectory, Guid.NewGuid() + ".wav");
            bool finished = false;
            try
            {
                for (int i = 0; i < files.Length; i++)
                {
                    sources[i] = new WAVFile(files[i].Filename);
                }
                WAVFile format = sources[0];
                int rate = format.m_sampleRate;
                int channels = format.m_channels;

                // Where each file starts and ends, in output frames.
                long[] starts = new long[sources.Length];
                long[] ends = new long[sources.Length];
                long total = 0;
                for (int i = 0; i < sources.Length; i++)
                {
                    starts[i] = (long)files[i].StartDelayOffsetInMilliseconds * rate / 1000;
                    ends[i] = starts[i] + sources[i].m_frameCount * rate / sources[i].m_sampleRate;
                    total = Math.Max(total, ends[i]);
                }

                int bytesPerSample = format.m_bitsPerSample / 8;
                int lastPercent = -1;
                using (BinaryWriter writer = new BinaryWriter(new FileStream(tempFile, FileMode.Create, FileAccess.Write)))
                {
                    WriteHeader(writer, format.m_channels, rate, format.m_bitsPerSample, total);
                    for (long blockStart = 0; blockStart < total; blockStart += BlockFrames)
                    {
                        if (reporter.Cancel)
                        {
                            return false;
                        }
                        int frames = (int)Math.Min(BlockFrames, total - blockStart);
                        double[] mix = new double[frames * channels];
                        for (int i = 0; i < sources.Length; i++)
                        {
                            MixInto(mix, blockStart, frames, channels, rate, sources[i], starts[i], ends[i], files[i].MergeMode);
                        }

                        byte[] bytes = new byte[mix.Length * bytesPerSample];
                        for (int s = 0; s < mix.Length; s++)
                        {
                            EncodeSample(mix[s], bytes, s * bytesPerSample, bytesPerSample);
                        }
                        writer.Write(bytes);

                        int percent = (int)((blockStart + frames) * 100 / total);
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            reporter.ReportProgress(percent);
                        }
                    }
                }

                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
                File.Move(tempFile, outputFile);
                finished = true;
                return true;
            }
            finally
            {
                foreach (WAVFile source in sources)
                {
                    if (source != null)
                    {
                        source.Dispose();
                    }
                }
                if (!finished && File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }

        /// <summary>
        /// Lays the part of source that falls in the block over mix. Output frame f takes the
        /// source frame at the same time; channels are averaged down to mono or repeated up.
        /// </summary>
        private static void MixInto(double[] mix, long blockStart, int frames, int channels, int rate,
            WAVFile source, long start, long end, WAVMergeMode mode)
        {
            long from = Math.Max(blockStart, start);
            long to = Math.Min(blockStart + frames, end);
            if (from >= to)
            {
                return;
            }

            long firstSource = (from - start) * source.m_sampleRate / rate;
            long lastSource = Math.Min((to - 1 - start) * source.m_sampleRate / rate, source.m_frameCount - 1);
            double[] samples = source.ReadFrames(firstSource, (int)(lastSource - firstSource + 1));
            int sourceChannels = source.m_channels;

            for (long f = from; f < to; f++)
            {
                long index = Math.Min((f - start) * source.m_sampleRate / rate, lastSource) - firstSource;
                for (int c = 0; c < channels; c++)
                {
                    double value;
                    if (channels == 1 && sourceChannels > 1)
                    {
                        value = 0;
                        for (int sc = 0; sc < sourceChannels; sc++)
                        {
                            value += samples[index * sourceChannels + sc];
                        }
                        value /= sourceChannels;
                    }
                    else
                    {
                        value = samples[index * sourceChannels + (c % sourceChannels)];
                    }

                    long target = (f - blockStart) * channels + c;
                    mix[target] = mode == WAVMergeMode.Overwrite ? value : mix[target] + value;
                }
            }
        }
    }
}
