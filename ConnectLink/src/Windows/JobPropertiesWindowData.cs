/*
 * Holds a job together with a source nickname as a plain pair of settable properties, with no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

using ConnectLink.Windows;

using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Locale;

namespace ConnectLink.Windows
{
    public class JobPropertiesWindowData
    {
        public Job Job { get; set; }
        public string SourceNickname { get; set; }
    }
}
