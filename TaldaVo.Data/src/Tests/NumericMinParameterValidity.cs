using System;
using System.Runtime.Serialization;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Specifies a base class for parameter classes that validates a minimum numeric value.
    /// </summary>
    [Serializable]
    public abstract class NumericMinParameterValidity<T> : ParameterValidity where T : struct
    {
        /// <summary>
        /// The minimum allowable value.
        /// </summary>
        private readonly T m_minimumValue;

        /// <summary>
        /// The edited value.
        /// </summary>
        private T m_currentValue;

        #region Constructors

        /// <summary>
        /// The current value starts at default(T), which is zero for numeric types. That value can
        /// be below the minimum until a real value is assigned.
        /// </summary>
        public NumericMinParameterValidity(int databaseId, T minimumValue) :
            base(databaseId)
        {
            m_minimumValue = minimumValue;
            m_currentValue = default(T);
        }

        protected NumericMinParameterValidity(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            // Uses key names that must stay matched with GetObjectData. This class writes no
            // version number of its own.
            m_minimumValue = (T)info.GetValue("MinimumValue", typeof(T));
            m_currentValue = (T)info.GetValue("CurrentNumericValue", typeof(T));
        }

        #endregion

        /// <summary>
        /// Gets the minimum allowed value.
        /// </summary>
        public T MinimumValue => m_minimumValue;

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        public T CurrentValue
        {
            get => m_currentValue;
            set => m_currentValue = value;
        }

        /// <summary>
        /// Each derived type decides whether the minimum is inclusive.
        /// </summary>
        public abstract bool IsValidValue(T value);

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MinimumValue", m_minimumValue);
            // Derived fields are written before the base class's fields. Keys must stay unique
            // across the whole hierarchy because they share one SerializationInfo.
            info.AddValue("CurrentNumericValue", m_currentValue);

            // Serialize the base class
            base.GetObjectData(info, context);
        }
    }
}
