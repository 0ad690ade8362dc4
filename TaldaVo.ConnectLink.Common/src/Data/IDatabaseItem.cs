/*
 * Declares a contract requiring one settable 64-bit ItemId on every implementing type.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Windows;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.Data;

namespace TaldaVo.ConnectLink.Common.Data
{
	public interface IDatabaseItem
	{
		long ItemId { get; set; }
	}
}
