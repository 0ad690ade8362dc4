using TaldaVo.Common;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace TaldaVo.ConnectLink.Common.JobLocation
{
    /// <summary>
    /// Provides a common interface for communication between workspace objects and their parent tab container.
    /// </summary>
    public interface IWorkspaceLoadProgress
    {
        /// <summary>
        /// Called whenever the workspace's load progress has changed.
        /// </summary>
        /// <param name="sender">The workspace whose load progress has changed.</param>
        /// <param name="value">The number of jobs that have loaded.</param>
        /// <param name="total">The total number of jobs to load.</param>
        bool JobLoadProgress(WorkSpace sender, int value, int total);
    }
}
