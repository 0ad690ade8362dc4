/*
 * Sends one error report. The ErrorReportMessage is serialized to bytes and passed, together with
 * the message's MAC address and UTC timestamp, to a newly created upload service client, which is
 * closed afterwards. Every call creates and closes its own client.
 */
using TaldaVo.Common;
using TaldaVo.Data;
using TaldaVo.Data.General;
using TaldaVo.Data.ReportingSystems;
using TaldaVo.Networking;

namespace TaldaVo.Networking.Services
{
    public class ErrorReportManager : IErrorReporter
    {
        #region IErrorReporter Members

        public void SendErrorReport(ErrorReportMessage error)
        {
            var reportData = GeneralUtilities.SerializeObjectToByteArray(error);

            var uploadService = new TaldaVoUploadServices();

            uploadService.SendErrorReport(reportData, error.MacAddress, error.UtcTimeStamp);

            uploadService.Close();
        }

        #endregion
    }
}
