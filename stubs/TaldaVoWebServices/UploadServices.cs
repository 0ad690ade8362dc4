// Stand-in for the TaldaVo upload services: error reports and uploaded files are stored in a folder.
using System;
using System.IO;
using System.ServiceModel;
using TaldaVo.WebServiceInterfaces;

namespace TaldaVo.WebServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UploadServices : ITaldaVoUploadServices
    {
        private readonly string m_storeFolder;

        public UploadServices(string storeFolder)
        {
            m_storeFolder = storeFolder;
            Directory.CreateDirectory(storeFolder);
        }

        public int Ping()
        {
            return int.MinValue;
        }

        public void ReloadLogins()
        {
        }

        /// <summary>
        /// Keeps the serialised report as "{mac}_{utc time}.report".
        /// </summary>
        public void SendErrorReport(byte[] errorReportMessage, string senderMacAddress, long utcTimeBinary)
        {
            string name = string.Format("{0}_{1:yyyyMMdd-HHmmss-fff}.report", senderMacAddress, DateTime.FromBinary(utcTimeBinary));
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalid, '-');
            }
            File.WriteAllBytes(Path.Combine(m_storeFolder, name), errorReportMessage);
        }

        public void UploadFile(RemoteFileInfo request)
        {
            using (request)
            using (Stream file = File.Create(Path.Combine(m_storeFolder, Path.GetFileName(request.FileName))))
            {
                request.FileByteStream.CopyTo(file);
            }
        }
    }
}
