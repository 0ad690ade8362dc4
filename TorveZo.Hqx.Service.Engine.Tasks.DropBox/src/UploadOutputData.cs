/*
 * Holds the result of an upload: either the shared link URL or an error message.
 */
using TorveZo.Hqx.Service.Engine.Tasks;

namespace TorveZo.Hqx.Service.Engine.Tasks.DropBox
{
    public class UploadOutputData : ThreadTaskOutputData
    {
        public string Error;
        public string Url;

    }
}
