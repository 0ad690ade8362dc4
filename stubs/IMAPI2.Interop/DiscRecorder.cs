// Stand-in for the IMAPI2 disc master and recorder: this machine has one DVD burner, "IMAPI2-STANDIN-0",
// mounted as D:\ and holding a blank DVD+RW. A device, so a plain stand-in that lets DvdBurner run.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace IMAPI2.Interop
{
    public interface MsftDiscMaster2 : IEnumerable
    {
        bool IsSupportedEnvironment { get; }
    }

    public class MsftDiscMaster2Class : MsftDiscMaster2
    {
        internal const string RecorderId = "IMAPI2-STANDIN-0";

        public bool IsSupportedEnvironment { get { return true; } }

        public IEnumerator GetEnumerator()
        {
            return new[] { RecorderId }.GetEnumerator();
        }
    }

    public interface IDiscRecorder2
    {
        void InitializeDiscRecorder(string recorderUniqueId);
        string[] VolumePathNames { get; }
        void AcquireExclusiveAccess(bool force, string clientName);
        void ReleaseExclusiveAccess();
        void EjectMedia();
    }

    public interface MsftDiscRecorder2 : IDiscRecorder2
    {
    }

    public class MsftDiscRecorder2Class : MsftDiscRecorder2
    {
        private string m_id;
        private string m_owner;

        public void InitializeDiscRecorder(string recorderUniqueId)
        {
            if (recorderUniqueId != MsftDiscMaster2Class.RecorderId)
            {
                throw new COMException("No such recorder: " + recorderUniqueId, unchecked((int)0x80070057));
            }
            m_id = recorderUniqueId;
        }

        public string[] VolumePathNames
        {
            get { return m_id == null ? new string[0] : new[] { "D:\\" }; }
        }

        public void AcquireExclusiveAccess(bool force, string clientName)
        {
            if (m_owner != null && !force)
            {
                throw new COMException("Recorder in use by " + m_owner, unchecked((int)0xC0AA0210));
            }
            m_owner = clientName;
        }

        public void ReleaseExclusiveAccess()
        {
            m_owner = null;
        }

        public void EjectMedia()
        {
        }
    }
}
