/*
 * Checks a parameter's current text against a fixed list built from a comma-separated string;
 * validity is recomputed whenever the current value changes and is cached in a flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
	/// <summary>
	/// Class for parameters that have a fixed set of valid values. like an enumeration
	/// </summary>
	[Serializable]
	public class FixedListParameterValidity : ParameterValidity
	{ 
		private readonly List<string> m_validValues;

		/// <summary>
		/// Starts false and is not serialized, so it stays false until CurrentValueChanged runs.
		/// </summary>
		private bool m_isValid;

		public FixedListParameterValidity(int databaseId, string commaSeparatedValues): base(databaseId)
		{
			m_validValues = new List<string>();

			if (!string.IsNullOrEmpty(commaSeparatedValues))
			{
				string[] separated;

				// Entries are trimmed but empty ones are kept: "A, B ,,C" gives A, B, an empty
				// entry and C. A null or empty string gives an empty list, so no value is valid.
				separated = commaSeparatedValues.Split(',');

				foreach (string item in separated)
				{
					m_validValues.Add(item.Trim());
				}
			}
		}

		public FixedListParameterValidity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			m_validValues = (List<string>) info.GetValue("ValidValues", typeof(List<string>));
		}

		public ReadOnlyCollection<string> ValidValues
		{
			get { return new ReadOnlyCollection<string>(m_validValues); }
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ValidValues",m_validValues);
			base.GetObjectData(info, context);
		}

		protected override void CurrentValueChanged()
		{
			base.CurrentValueChanged();

			// Exact, case-sensitive match against the trimmed entries.
			if (m_validValues.Contains(CurrentValueString))
			{
				m_isValid = true;
			}
			else
			{
				m_isValid = false;
			}
		}


		public override bool CurrentValueIsValid()
		{
			return m_isValid;
		}
	}


}
