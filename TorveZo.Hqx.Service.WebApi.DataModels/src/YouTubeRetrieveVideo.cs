/*
 * One video entry from a retrieval: channel and playlist identity, title, description, position,
 * status and URL. PublishedAt is kept both parsed and as its raw string, and ResourceId carries
 * the nested ids.
 */
using System;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class YouTubeRetrieveVideo
    {
        public string ChannelId { get; set; }
        public string ChannelTitle { get; set; }
        public string Description { get; set; }
        public string ETag { get; set; }
        public string PlaylistId { get; set; }
        public long Position { get; set; }
        public DateTime PublishedAt { get; set; }
        public string PublishedAtRaw { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public string URL { get; set; }
        public ResourceId ResourceId { get; set; }
    }
}
