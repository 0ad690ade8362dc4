/*
 * Result of a retrieval: the list of videos found, which is null until set.
 */
using System.Collections.Generic;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class YouTubeRetrieveTaskOutputData : TaskOutputData
    {
        public List<YouTubeRetrieveVideo> Videos;                
    }
}
