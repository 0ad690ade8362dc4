using System;
using TaldaVo.ConnectLink.Common.Jobs;

namespace ConnectLink
{
    /// <summary>A job found on a drive or in a workspace could not be imported (JobSelector, shown by ExceptionReporter).</summary>
    public class JobImportException : JobException
    {
        public JobImportException(string errorMsg) : base(errorMsg)
        {
        }
    }

    /// <summary>A report (DVD, slideshow, email) could not be made.</summary>
    public class ReportException : Exception
    {
        public ReportException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>A report ran out of memory; ExceptionReporter checks it before ReportException.</summary>
    public class ReportOutofMemoryException : ReportException
    {
        public ReportOutofMemoryException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
