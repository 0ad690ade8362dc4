/*
 * Generic base for parameter checks with a fixed maximum on a numeric value type. It holds the
 * maximum and the last numeric current value and serializes both, while subclasses parse the text
 * and define the comparison.
 */
using System;
using System.Runtime.Serialization;

namespace TaldaVo.Data.Tests
{

	/// <summary>
	/// Base class for a value that has a maximum allowable value
	/// </summary>
	[Serializable]
	public abstract class NumericMaxParameterValidity<T> : ParameterValidity where T : struct
	{
		private readonly T m_maximumValue;

		private T m_currentValue;

		public NumericMaxParameterValidity(int databaseId, T maximumValue) : base(databaseId)
		{
			m_maximumValue = maximumValue;
			// The current value starts at the type's default, which is 0 for numeric types.
			m_currentValue = new T();
		}

		protected NumericMaxParameterValidity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			m_maximumValue = (T) info.GetValue("MaximumValue", typeof(T));
			m_currentValue = (T) info.GetValue("CurrentNumericValue", typeof (T));
		}

		public T MaximumValue
		{
			get { return m_maximumValue; }
		}

		public T CurrentValue
		{
			get { return m_currentValue; }
			set { m_currentValue = value; }
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("MaximumValue", m_maximumValue);
			info.AddValue("CurrentNumericValue", m_currentValue);

			base.GetObjectData(info, context);
		}


		/// <summary>
		/// Subclasses decide whether the bound is inclusive.
		/// </summary>
		public abstract bool IsValidValue(T value);
	}


}
