using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace TaldaVo.Sound
{
    /// <summary>
    /// Listens to a sound input device through the Windows wave-in API (winmm) and reports the
    /// peak level of every filled buffer through LevelMeterFeedback.
    /// </summary>
    public class SoundRecorder : IDisposable
    {
        public delegate void LevelMeterFeedbackEvent(object sender, short dataChunk);
        public event LevelMeterFeedbackEvent LevelMeterFeedback;

        private const int CALLBACK_EVENT = 0x00050000;
        private const int WAVE_FORMAT_PCM = 1;
        private const int WHDR_DONE = 0x00000001;
        private const int MMSYSERR_NOERROR = 0;

        [StructLayout(LayoutKind.Sequential)]
        private struct WaveFormatEx
        {
            public short wFormatTag;
            public short nChannels;
            public int nSamplesPerSec;
            public int nAvgBytesPerSec;
            public short nBlockAlign;
            public short wBitsPerSample;
            public short cbSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WaveHdr
        {
            public IntPtr lpData;
            public int dwBufferLength;
            public int dwBytesRecorded;
            public IntPtr dwUser;
            public int dwFlags;
            public int dwLoops;
            public IntPtr lpNext;
            public IntPtr reserved;
        }

        [DllImport("winmm.dll")]
        private static extern int waveInOpen(out IntPtr hWaveIn, int uDeviceID, ref WaveFormatEx lpFormat, IntPtr dwCallback, IntPtr dwInstance, int dwFlags);
        [DllImport("winmm.dll")]
        private static extern int waveInPrepareHeader(IntPtr hWaveIn, IntPtr lpWaveInHdr, int uSize);
        [DllImport("winmm.dll")]
        private static extern int waveInUnprepareHeader(IntPtr hWaveIn, IntPtr lpWaveInHdr, int uSize);
        [DllImport("winmm.dll")]
        private static extern int waveInAddBuffer(IntPtr hWaveIn, IntPtr lpWaveInHdr, int uSize);
        [DllImport("winmm.dll")]
        private static extern int waveInStart(IntPtr hWaveIn);
        [DllImport("winmm.dll")]
        private static extern int waveInReset(IntPtr hWaveIn);
        [DllImport("winmm.dll")]
        private static extern int waveInClose(IntPtr hWaveIn);

        private static readonly int HeaderSize = Marshal.SizeOf(typeof(WaveHdr));

        private IntPtr m_waveIn = IntPtr.Zero;
        private IntPtr[] m_headers;
        private readonly AutoResetEvent m_bufferDone = new AutoResetEvent(false);
        private Thread m_thread;
        private volatile bool m_stopping;
        private int m_bitsPerSample;

        private SoundRecorder()
        {
        }

        ~SoundRecorder()
        {
            Dispose();
        }

        /// <summary>
        /// Opens the input device with the given PCM format, queues bufferCount buffers of
        /// bufferSize bytes and starts capturing. Throws if the device can't be opened.
        /// </summary>
        public static SoundRecorder StartListening(int deviceId, int samplesPerSecond, int bitsPerSample, int channels, int bufferSize, int bufferCount)
        {
            SoundRecorder recorder = new SoundRecorder();
            recorder.m_bitsPerSample = bitsPerSample;

            WaveFormatEx format = new WaveFormatEx();
            format.wFormatTag = WAVE_FORMAT_PCM;
            format.nChannels = (short)channels;
            format.nSamplesPerSec = samplesPerSecond;
            format.wBitsPerSample = (short)bitsPerSample;
            format.nBlockAlign = (short)(channels * bitsPerSample / 8);
            format.nAvgBytesPerSec = samplesPerSecond * format.nBlockAlign;

            int result = waveInOpen(out recorder.m_waveIn, deviceId, ref format,
                recorder.m_bufferDone.SafeWaitHandle.DangerousGetHandle(), IntPtr.Zero, CALLBACK_EVENT);
            if (result != MMSYSERR_NOERROR)
            {
                throw new InvalidOperationException("waveInOpen failed with error " + result + " for device " + deviceId + ".");
            }

            recorder.m_headers = new IntPtr[bufferCount];
            for (int i = 0; i < bufferCount; i++)
            {
                WaveHdr header = new WaveHdr();
                header.lpData = Marshal.AllocHGlobal(bufferSize);
                header.dwBufferLength = bufferSize;
                IntPtr headerPtr = Marshal.AllocHGlobal(HeaderSize);
                Marshal.StructureToPtr(header, headerPtr, false);
                recorder.m_headers[i] = headerPtr;
                waveInPrepareHeader(recorder.m_waveIn, headerPtr, HeaderSize);
                waveInAddBuffer(recorder.m_waveIn, headerPtr, HeaderSize);
            }

            recorder.m_thread = new Thread(recorder.Listen);
            recorder.m_thread.IsBackground = true;
            recorder.m_thread.Start();

            waveInStart(recorder.m_waveIn);
            return recorder;
        }

        /// <summary>
        /// Each filled buffer is measured, reported and queued again until Stop.
        /// </summary>
        private void Listen()
        {
            while (!m_stopping)
            {
                m_bufferDone.WaitOne(100);
                foreach (IntPtr headerPtr in m_headers)
                {
                    if (m_stopping)
                    {
                        return;
                    }
                    WaveHdr header = (WaveHdr)Marshal.PtrToStructure(headerPtr, typeof(WaveHdr));
                    if ((header.dwFlags & WHDR_DONE) == 0)
                    {
                        continue;
                    }

                    short level = PeakLevel(header.lpData, header.dwBytesRecorded);
                    LevelMeterFeedbackEvent handler = LevelMeterFeedback;
                    if (handler != null)
                    {
                        handler(this, level);
                    }

                    // The buffer goes back to the driver with its done flag cleared.
                    header.dwFlags &= ~WHDR_DONE;
                    header.dwBytesRecorded = 0;
                    Marshal.StructureToPtr(header, headerPtr, false);
                    if (!m_stopping)
                    {
                        waveInAddBuffer(m_waveIn, headerPtr, HeaderSize);
                    }
                }
            }
        }

        /// <summary>
        /// The highest absolute sample in the buffer, on the 16-bit scale (8-bit samples are
        /// unsigned around 128 and are scaled up).
        /// </summary>
        private short PeakLevel(IntPtr data, int length)
        {
            int peak = 0;
            if (m_bitsPerSample == 8)
            {
                for (int i = 0; i < length; i++)
                {
                    peak = Math.Max(peak, Math.Abs((Marshal.ReadByte(data, i) - 128) * 256));
                }
            }
            else
            {
                for (int i = 0; i + 1 < length; i += 2)
                {
                    peak = Math.Max(peak, Math.Abs((int)Marshal.ReadInt16(data, i)));
                }
            }
            return (short)Math.Min(peak, short.MaxValue);
        }

        /// <summary>
        /// Stops capturing and hands every buffer back from the driver.
        /// </summary>
        public void Stop()
        {
            if (m_waveIn == IntPtr.Zero || m_stopping)
            {
                return;
            }
            m_stopping = true;
            m_bufferDone.Set();
            if (m_thread != null)
            {
                m_thread.Join(1000);
            }
            waveInReset(m_waveIn);
        }

        public void Dispose()
        {
            Stop();
            if (m_waveIn != IntPtr.Zero)
            {
                foreach (IntPtr headerPtr in m_headers)
                {
                    waveInUnprepareHeader(m_waveIn, headerPtr, HeaderSize);
                    WaveHdr header = (WaveHdr)Marshal.PtrToStructure(headerPtr, typeof(WaveHdr));
                    Marshal.FreeHGlobal(header.lpData);
                    Marshal.FreeHGlobal(headerPtr);
                }
                waveInClose(m_waveIn);
                m_waveIn = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }
    }
}
