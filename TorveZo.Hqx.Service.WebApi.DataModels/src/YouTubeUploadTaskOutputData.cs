/*
 * Result of a YouTube upload: its URL, held separately from the base Url field.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class YouTubeUploadTaskOutputData : TaskOutputData
    {
        public string Url;
    }
}
