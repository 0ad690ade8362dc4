// Stand-in for the IMAPI2 data writer: writes an image stream to the stand-in burner's blank DVD+RW,
// sector by sector, raising Update with the write progress and honouring CancelWrite.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IMAPI2.Interop
{
    public delegate void DiscFormat2Data_EventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress);

    public interface IDiscFormat2DataEventArgs
    {
        int ElapsedTime { get; }
        int RemainingTime { get; }
        int TotalTime { get; }
        int StartLba { get; }
        int SectorCount { get; }
        int LastReadLba { get; }
        int LastWrittenLba { get; }
        int TotalSystemBuffer { get; }
        int UsedSystemBuffer { get; }
        int FreeSystemBuffer { get; }
        IMAPI_FORMAT2_DATA_WRITE_ACTION CurrentAction { get; }
    }

    public interface IDiscFormat2Data
    {
        void CancelWrite();
    }

    public interface MsftDiscFormat2Data : IDiscFormat2Data
    {
        bool IsRecorderSupported(IDiscRecorder2 recorder);
        IDiscRecorder2 Recorder { get; set; }
        object[] SupportedMediaTypes { get; }
        IMAPI_FORMAT2_DATA_MEDIA_STATE CurrentMediaStatus { get; }
        IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType { get; }
        bool MediaHeuristicallyBlank { get; }
        object[] MultisessionInterfaces { get; }
        string ClientName { get; set; }
        bool ForceMediaToBeClosed { get; set; }
        bool DisableConsumerDvdCompatibilityMode { get; set; }
        event DiscFormat2Data_EventHandler Update;
        void Write(IStream data);
    }

    public class MsftDiscFormat2DataClass : MsftDiscFormat2Data
    {
        internal const int SectorSize = 2048;
        private const int RequestCancelled = unchecked((int)0xC0AA0002);
        private volatile bool m_cancel;

        public event DiscFormat2Data_EventHandler Update;

        public bool IsRecorderSupported(IDiscRecorder2 recorder)
        {
            return recorder is MsftDiscRecorder2Class;
        }

        public IDiscRecorder2 Recorder { get; set; }

        public object[] SupportedMediaTypes
        {
            get { return new object[] { IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW }; }
        }

        public IMAPI_FORMAT2_DATA_MEDIA_STATE CurrentMediaStatus
        {
            get { return IMAPI_FORMAT2_DATA_MEDIA_STATE.IMAPI_FORMAT2_DATA_MEDIA_STATE_BLANK; }
        }

        public IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType
        {
            get { return IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW; }
        }

        public bool MediaHeuristicallyBlank { get { return true; } }

        public object[] MultisessionInterfaces { get { return new object[0]; } }

        public string ClientName { get; set; }

        public bool ForceMediaToBeClosed { get; set; }

        public bool DisableConsumerDvdCompatibilityMode { get; set; }

        public void CancelWrite()
        {
            m_cancel = true;
        }

        /// <summary>
        /// Reads the whole image in sectors; Update is raised after each block of sectors and at the end.
        /// </summary>
        public void Write(IStream data)
        {
            if (Recorder == null)
            {
                throw new COMException("No recorder set", unchecked((int)0x80004005));
            }
            m_cancel = false;
            System.Runtime.InteropServices.ComTypes.STATSTG stat;
            data.Stat(out stat, 1);
            int sectors = (int)((stat.cbSize + SectorSize - 1) / SectorSize);
            var buffer = new byte[SectorSize * 16];
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                int written = 0;
                while (true)
                {
                    data.Read(buffer, buffer.Length, read);
                    int count = Marshal.ReadInt32(read);
                    if (count <= 0)
                    {
                        break;
                    }
                    written += (count + SectorSize - 1) / SectorSize;
                    RaiseUpdate(IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA, written, sectors);
                    if (m_cancel)
                    {
                        throw new COMException("Request cancelled", RequestCancelled);
                    }
                }
                RaiseUpdate(IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_COMPLETED, written, sectors);
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
        }

        private void RaiseUpdate(IMAPI_FORMAT2_DATA_WRITE_ACTION action, int written, int sectors)
        {
            var handler = Update;
            if (handler != null)
            {
                handler(this, new WriteProgress(action, written, sectors));
            }
        }

        private class WriteProgress : IDiscFormat2DataEventArgs
        {
            public WriteProgress(IMAPI_FORMAT2_DATA_WRITE_ACTION action, int written, int sectors)
            {
                CurrentAction = action;
                SectorCount = sectors;
                LastReadLba = written;
                LastWrittenLba = written;
            }

            public int ElapsedTime { get { return 0; } }
            public int RemainingTime { get { return 0; } }
            public int TotalTime { get { return 0; } }
            public int StartLba { get { return 0; } }
            public int SectorCount { get; private set; }
            public int LastReadLba { get; private set; }
            public int LastWrittenLba { get; private set; }
            public int TotalSystemBuffer { get { return 0; } }
            public int UsedSystemBuffer { get { return 0; } }
            public int FreeSystemBuffer { get { return 0; } }
            public IMAPI_FORMAT2_DATA_WRITE_ACTION CurrentAction { get; private set; }
        }
    }
}
