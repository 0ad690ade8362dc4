/*
 * Single-method contract for handing an ErrorReportMessage on to be sent.
 */
namespace TaldaVo.Data.ReportingSystems
{
    using TaldaVo.Data.General;



    public interface IErrorReporter
    {
        void SendErrorReport(ErrorReportMessage error);
    }
}
