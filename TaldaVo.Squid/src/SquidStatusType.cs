/*
 * Lists statuses; NoResponse, not Unknown, is first and so is the default value.
 */
namespace TaldaVo.Squid
{
	public enum SquidStatusType
	{
		NoResponse, Unknown, Okay, ReelNotCounting, ReelNotResponding, DataLinkCommError, VideoLost
	}
}
