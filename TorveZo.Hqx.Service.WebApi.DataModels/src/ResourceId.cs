/*
 * Identifies a YouTube resource by channel, playlist and video ids, along with its kind and ETag.
 * YouTubeRetrieveVideo holds one of these.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class ResourceId
    {
        public string ChannelId { get; set; }
        public string ETag { get; set; }
        public string Kind { get; set; }
        public string PlaylistId { get; set; }
        public string VideoId { get; set; }
    }
}
