using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.ReportingSystems {
	/// <summary>
	/// A company item type.
	/// </summary>
	[Serializable]
	public class Company: ItemType {
		/// <summary>Constructor.</summary>
		public Company(int databaseId, string name, string description): base(databaseId, name, description) {
		}

		/// <summary>Constructor from an existing item type.</summary>
		/// <param name="itemType">Input type to convert to company.</param>
		public Company(ItemType itemType): base(itemType.ItemId, itemType.Name, itemType.Description) {
		}

		/// <summary>Constructor for serializable classes.</summary>
		public Company(SerializationInfo info, StreamingContext context): base(info, context) {
		}

		/// <summary>Empty instance.</summary>
		public static Company Empty {
			// Each read builds a new instance, so a caller that changes the returned company never
			// alters what later callers get.
			get { return new Company(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString); }
		}

		/// <summary>Create a copy of this instance.</summary>
		/// <returns>Copy of this instance.</returns>
		public Company Copy() {
			return GeneralUtilities.GetCopy(this);
		}

		/// <summary>String representation of this instance.</summary>
		/// <returns>The company name.</returns>
		public override string ToString() {
			// Display text is the name alone, so companies that share a name show the same text
			// even when their ids differ.
			return Name;
		}
	}
}
