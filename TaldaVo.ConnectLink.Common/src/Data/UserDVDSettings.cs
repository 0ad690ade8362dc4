using System;

namespace TaldaVo.ConnectLink.Common.Data
{
    /// <summary>
    /// The DVD report settings that a DVD template carries; serialized with the template.
    /// </summary>
    [Serializable]
    public class UserDVDSettings
    {
    }
}
