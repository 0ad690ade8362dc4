/*
 * Exceptions for job loading failures, each carrying only a message; catching JobException also
 * catches the three more specific kinds.
 */
namespace TaldaVo.ConnectLink.Common.Jobs
{
    using System;

    public class JobException : Exception
    {
        public JobException(string errorMsg) : base(errorMsg)
        {

        }
    }

    public class JobFileNotFoundJobException : JobException
    {
        public JobFileNotFoundJobException(string errorMsg) : base(errorMsg)
        {

        }
    }

    public class InvalidJobFileJobException : JobException
    {
        public InvalidJobFileJobException(string errorMsg) : base(errorMsg)
        {

        }
    }

    public class WorkspaceNotFoundJobException : JobException
    {
        public WorkspaceNotFoundJobException(string errorMsg) : base(errorMsg)
        {

        }
    }
}
