using System.Linq;
using System.Threading;
using TaldaVo.ConnectLink.Common.RapidReports;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Services.Tests
{
    [Collection("Servers")]
    public class RapidReportTests
    {
        private static RapidReportArgs Call(ReportConnection connection, System.Action request)
        {
            RapidReportArgs result = null;
            var done = new ManualResetEventSlim();
            ReportConnection.ResponseHandler handler = (sender, args) => { result = args; done.Set(); };
            connection.OnResponseComplete += handler;
            request();
            Assert.True(done.Wait(20000), "no reply");
            connection.OnResponseComplete -= handler;
            return result;
        }

        [Fact]
        public void ListAndFlagJobs()
        {
            var connection = new ReportConnection(Servers.RapidReportAddress);
            Assert.Equal(RapidApiStatus.GETJOBS_FAIL, Call(connection, () => connection.GetJobList("rr@hq.example", "wrong")).Message);

            RapidReportArgs list = Call(connection, () => connection.GetJobList("rr@hq.example", "rr-pass"));
            Assert.Equal(RapidApiStatus.GETJOBS_SUCCESS, list.Message);
            var jobs = ((JsonJobObject)list.Data).jobs;
            Assert.Equal(new[] { "Main St sewer", "Elm St lateral" }, jobs.Select(j => j.JobName));
            Assert.Equal(Servers.FirstReportJob, jobs[0].UniqueId);

            Assert.Equal(RapidApiStatus.FLAGJOBS_SUCCESS, Call(connection, () => connection.FlagJob(jobs[0].UniqueId.ToString())).Message);
            Assert.Equal(RapidApiStatus.FLAGJOBS_FAIL, Call(connection, () => connection.FlagJob("no-such-job")).Message);
            RapidReportArgs again = Call(connection, () => connection.GetJobList("rr@hq.example", "rr-pass"));
            Assert.Equal(new[] { "Elm St lateral" }, ((JsonJobObject)again.Data).jobs.Select(j => j.JobName));

            Assert.Equal(RapidApiStatus.LOGOUT_SUCCESS, Call(connection, connection.Logout).Message);
            Assert.Equal(RapidApiStatus.FLAGJOBS_FAIL, Call(connection, () => connection.FlagJob(jobs[1].UniqueId.ToString())).Message);
        }
    }
}
