/*
 * Groups three integer fields in a struct; an unset instance holds zeros.
 */
namespace TaldaVo.Squid
{
	public struct SquidInfo
	{
		public int CableLength;

		public int ReelType;

		public int CableType;
	}
}
