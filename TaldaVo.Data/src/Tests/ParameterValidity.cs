/*
 * Holds one validity rule for a measured parameter: its validity type, the latest value as a
 * string, an error message and the id of the expected results it belongs to. SetCurrentValue
 * stores a new string and then calls the CurrentValueChanged hook, and validation asks
 * CurrentValueIsValid. Both hooks do nothing here, so any real checking comes from derived
 * classes. ErrorMessage can be set only by derived classes and is appended to the failure text.
 * All four fields travel through binary serialization together with the base item id.
 */
using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>Used to validate the results of a test.</summary>
    [Serializable]
    public class ParameterValidity
        : DatabaseItem
    {
        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="databaseId">The database id.</param>
        public ParameterValidity(int databaseId)
            : base(databaseId)
        {
            m_errorMessage = String.Empty;
            m_validityType = MeasurementValidityType.Empty;
            m_currentValue = GeneralUtilities.InvalidString;
            // InvalidInt marks the expected-results foreign key as not yet assigned.
            m_expectedResultsId = GeneralUtilities.InvalidInt;
        }

        /// <summary>
        /// Used for deserialization.
        /// </summary>
        /// <param name="info">The serialization information used to serialize this object.</param>
        /// <param name="context">The serialization context.</param>
        protected ParameterValidity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These keys match GetObjectData; the validity type comes back as an object and is
            // cast, so that type must itself be serializable.
            m_errorMessage = info.GetString("ErrorMessage");
            m_validityType = (MeasurementValidityType)info.GetValue("ValidityType", typeof(MeasurementValidityType));
            m_currentValue = info.GetString("CurrentValue");
            m_expectedResultsId = info.GetInt32("ExpectedResultsId");
        }

        /// <summary>
        /// Returns an empty parameter validity object.
        /// </summary>
        public static ParameterValidity Empty
        {
            get
            {
                // Each read builds a new instance with an InvalidInt id, so callers never share or
                // change one common Empty object.
                return new ParameterValidity(GeneralUtilities.InvalidInt);
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ErrorMessage", m_errorMessage);
            info.AddValue("ValidityType", m_validityType);
            info.AddValue("CurrentValue", m_currentValue);
            info.AddValue("ExpectedResultsId", m_expectedResultsId);

            // Entries are looked up by key when read back, so the order in which this class and
            // its base add values does not matter.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Gets or sets the expected results id foreign key.
        /// </summary>
        /// <remarks>Required property.</remarks>
        public int ExpectedResultsId
        {
            get
            {
                return m_expectedResultsId;
            }
            set
            {
                m_expectedResultsId = value;
            }
        }

        /// <summary>
        /// Gets or sets the validity type.
        /// </summary>
        /// <remarks>Required property.</remarks>
        public MeasurementValidityType ValidityType
        {
            get
            {
                return m_validityType;
            }
            set
            {
                // A null type is replaced with MeasurementValidityType.Empty rather than stored.
                if (value != null)
                {
                    m_validityType = value;
                }
                else
                {
                    m_validityType = MeasurementValidityType.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        public string CurrentValueString
        {
            get
            {
                // This is the raw string given to SetCurrentValue; no parsing happens here.
                return m_currentValue;
            }
        }

        /// <summary>
        /// The error message if something is wrong.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return m_errorMessage;
            }
            protected set
            {
                // Only derived classes can set the message; null is stored as an empty string.
                if (value != null)
                {
                    m_errorMessage = value;
                }
                else
                {
                    m_errorMessage = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets a string indicating the key for this object.
        /// </summary>
        public override string Key
        {
            get
            {
                // The key is the item id as text, e.g. an ItemId of 42 gives "42".
                return this.ItemId.ToString();
            }
        }

        /// <summary>
        /// Always returns true here. The value is stored before CurrentValueChanged runs, so an
        /// override already sees the new value through CurrentValueString.
        /// </summary>
        public bool SetCurrentValue(string valueString)
        {
            m_currentValue = valueString;

            CurrentValueChanged();

            return true;
        }

        protected virtual void CurrentValueChanged()
        {
        }

        /// <summary>
        /// The base rule accepts every value, so ValidateInternal adds no error unless a derived
        /// class overrides this.
        /// </summary>
        public virtual bool CurrentValueIsValid()
        {
            //default implementation does nothing.
            return true;
        }

        #region IValidation Members

        /// <summary>
        /// base.ValidateInternal is not called, so an unset ItemId gives no warning here, and the
        /// result's class name is the fixed "ParameterValidity".
        /// </summary>
        protected override ValidationResult ValidateInternal()
        {
            ValidationResult result = new ValidationResult("ParameterValidity", "Describes the limits set on a measurement or parameter.");

            if (!CurrentValueIsValid())
            {
                // e.g. with ErrorMessage "too high" the text reads "The current value is not
                // valid.  Message = too high", and the same text fills both the developer and user
                // messages.
                string errorString = "The current value is not valid.  Message = " + ErrorMessage;

                ValidationError error = new ValidationError("CurrentValue", m_currentValue, errorString)
                {
                    DeveloperMessage = errorString,
                    UserMessage = errorString
                };

                result.AddError(error);
            }

            return result;
        }

        #endregion

        #region Private Data

        private string m_currentValue;
        private string m_errorMessage;
        private int m_expectedResultsId;
        private MeasurementValidityType m_validityType;

        #endregion Private Data
    }
}
