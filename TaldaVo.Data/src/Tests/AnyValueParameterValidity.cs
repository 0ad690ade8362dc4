/*
 * Declares a serializable ParameterValidity subtype that adds no members of its own, passing its
 * database id and serialization data straight to the base constructors.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo;
using TaldaVo.Data.Tests;
using TaldaVo.Data;

namespace TaldaVo.Data.Tests
{
	[Serializable]
	public class AnyValueParameterValidity : ParameterValidity
	{
		#region Constructors

		public AnyValueParameterValidity(Int32 databaseId)
			: base(databaseId)
		{
		}

		/// <summary>
		/// Deserialization constructor; all stored state is read by the base class, since this type
		/// declares no fields.
		/// </summary>
		protected AnyValueParameterValidity(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion
	}
}
