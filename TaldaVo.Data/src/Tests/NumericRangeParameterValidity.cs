/*
 * Adds a typed minimum, maximum and current value to ParameterValidity for numeric value types,
 * and leaves deciding what counts as valid to derived classes through IsValidValue. The bounds are
 * fixed at construction and only the current value can change afterwards. All three values are
 * written to, and restored from, the serialization data alongside the base fields.
 */
using System;
using System.Runtime.Serialization;

using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    [Serializable]
    public abstract class NumericRangeParameterValidity<T> : ParameterValidity
        where T : struct
    {
        public abstract bool IsValidValue(T value);

        /// <summary>
        /// The current value starts at default(T), e.g. 0 for int, whatever range is given.
        /// </summary>
        public NumericRangeParameterValidity(int databaseId, T minimumValue, T maximumValue)
            : base(databaseId)
        {
            m_maximumValue = maximumValue;
            m_minimumValue = minimumValue;
            m_currentValue = default(T);
        }

        protected NumericRangeParameterValidity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The keys match GetObjectData; the current value is stored as "CurrentNumericValue"
            // so it does not clash with the string "CurrentValue" entry the base class adds to the
            // same SerializationInfo.
            m_maximumValue = (T)info.GetValue("MaximumValue", typeof(T));
            m_minimumValue = (T)info.GetValue("MinimumValue", typeof(T));
            m_currentValue = (T)info.GetValue("CurrentNumericValue", typeof(T));
        }

        public T MaximumValue
        {
            get
            {
                return m_maximumValue;
            }
        }

        public T MinimumValue
        {
            get
            {
                return m_minimumValue;
            }
        }

        public T CurrentValue
        {
            get
            {
                return m_currentValue;
            }
            set
            {
                m_currentValue = value;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MaximumValue", m_maximumValue);
            info.AddValue("MinimumValue", m_minimumValue);
            info.AddValue("CurrentNumericValue", m_currentValue);

            base.GetObjectData(info, context);
        }

        private readonly T m_maximumValue;

        private readonly T m_minimumValue;

        private T m_currentValue;
    }
}
