/*
 * Float version of an inclusive minimum and maximum range check. When the edited text changes,
 * CurrentValueChanged parses it, stores the float in CurrentValue and sets ErrorMessage to say
 * whether the value is below, above or within the range. Text that cannot be parsed only sets a
 * type error.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Describes validity of a float parameter.
    /// </summary>
    [Serializable]
    public class FloatRangeParameterValidity : NumericRangeParameterValidity<float>
    {
        #region Constructors

        public FloatRangeParameterValidity(int databaseId, float minimumValue, float maximumValue) :
            base(databaseId, minimumValue, maximumValue)
        {
        }

        protected FloatRangeParameterValidity(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
        #endregion

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns>A copy of this instance.</returns>
        public FloatRangeParameterValidity Copy()
        {
            return GeneralUtilities.GetCopy(this);
        }

        protected override void CurrentValueChanged()
        {
            // float.TryParse reads the text using the current culture's number format.
            bool success = float.TryParse(CurrentValueString, out var floatValue);
            if (success)
            {
                CurrentValue = floatValue;
                SetErrorMessage();
            }
            else
            {
                // CurrentValue keeps its previous value here, so CurrentValueIsValid reports on
                // that earlier value.
                ErrorMessage = "Value is not of the correct type.";
            }
        }

        public override bool IsValidValue(float value)
        {
            // Both bounds are inclusive. With a range of 0 to 10, the values 0 and 10 pass and
            // 10.5 fails. NaN fails because every comparison with it is false.
            return (value >= MinimumValue) && (value <= MaximumValue);
        }

        public override bool CurrentValueIsValid()
        {
            return (CurrentValue >= MinimumValue) && (CurrentValue <= MaximumValue);
        }

        private void SetErrorMessage()
        {
            string message;
            // Example: with a minimum of 1, a maximum of 5 and a current value of 7, the second
            // branch runs and reports a value above the maximum.
            if (CurrentValue < MinimumValue)
            {
                message = $"The current value {CurrentValue} is less than the minimum allowed value of {MinimumValue}";
            }
            else if (CurrentValue > MaximumValue)
            {
                message = $"The current value {CurrentValue} is greater than the maximum allowed value of {MaximumValue}";
            }
            else
            {
                message = "No error";
            }

            ErrorMessage = message;
        }
    }
}
