using System.ServiceModel;

namespace TaldaVo.WebServiceInterfaces
{
    /// <summary>
    /// Interface used to push Error logs and files to the server
    /// </summary>
    [ServiceContract]
    public interface ITaldaVoUploadServices
        : ITaldaVoWebService
    {
        /// <summary>
        /// Sends an error report to TaldaVo
        /// </summary>
        /// <param name="errorReportMessage">The error report message</param>
        /// <param name="senderMacAddress">Sender mac address</param>
        /// <param name="utcTimeBinary">The time of the error report in UTC binary form</param>
        [OperationContract]
        void SendErrorReport(byte[] errorReportMessage, string senderMacAddress, long utcTimeBinary);


        /// <summary>
        /// Uploads a file to the server
        /// </summary>
        /// <param name="request">The remote file request</param>
        [OperationContract]
        void UploadFile(RemoteFileInfo request);
    }
}
