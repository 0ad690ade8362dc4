using System.Windows.Documents;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// A text run of a flow document; the owner of the attached tag properties of
    /// AttachableTagData.
    /// </summary>
    public class BindableRun : Run
    {
    }
}
