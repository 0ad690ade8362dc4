using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Windows;
using TaldaVo.ConnectLink.Common.Auxiliary;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Saving;
using TaldaVo.ConnectLink.Common.Services;
using TaldaVo.ConnectLink.Common.Services.YouTube;
using TaldaVo.ConnectLink.Common.Updates;
using TaldaVo.Data;

namespace TaldaVo.ConnectLink.Common.Data
{
	/// <summary>
	/// ItemId is the row key that links an object to its database record.
	/// </summary>
	public interface IDatabaseItem
	{
		long ItemId { get; set; }
	}
}
