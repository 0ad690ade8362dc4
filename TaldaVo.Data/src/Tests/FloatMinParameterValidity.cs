/*
 * A minimum-value rule for Single parameters, built on NumericMinParameterValidity. The
 * CurrentValueChanged override parses CurrentValueString. On success it updates CurrentValue and
 * the error message, and on failure it sets a type error while leaving CurrentValue unchanged. The
 * minimum is inclusive.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    [Serializable]
    public class FloatMinParameterValidity : NumericMinParameterValidity<Single>
    {
        public FloatMinParameterValidity(Int32 databaseId,
                                             Single minimumValue)
            : base(databaseId, minimumValue)
        {
        }

        protected FloatMinParameterValidity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public FloatMinParameterValidity Copy()
        {
            // The copy is made through GeneralUtilities.GetCopy, so it does not share this
            // object's instance.
            return GeneralUtilities.GetCopy<FloatMinParameterValidity>(this);
        }

        protected override void CurrentValueChanged()
        {
            Boolean result = false;
            Single temp = GeneralUtilities.FloatPointInfinity;
            // TryParse uses the current culture, so "2,5" reads as 2.5 under a culture with a
            // comma decimal separator, and "1e3" reads as 1000.
            result = Single.TryParse(CurrentValueString, out temp);

            if (result)
            {
                CurrentValue = temp;
                SetErrorMessage();
            }
            else
            {
                // CurrentValue keeps its previous number here, so CurrentValueIsValid still judges
                // that earlier value.
                ErrorMessage = "Value is not of the correct type.";
            }
        }

        /// <summary>
        /// Like CurrentValueIsValid, this accepts values at or above MinimumValue.
        /// </summary>
        public override Boolean IsValidValue(Single value)
        {
            return (value >= MinimumValue);
        }

        public override Boolean CurrentValueIsValid()
        {
            // The test is inclusive: a value equal to MinimumValue is valid.
            return (CurrentValue >= MinimumValue);
        }

        /// <summary>
        /// Builds the message from CurrentValue; for example, with a minimum of 2.5, a value of 2
        /// yields the "less than" text and 3 yields "No error".
        /// </summary>
        private void SetErrorMessage()
        {
            String message = String.Empty;
            if (CurrentValue < MinimumValue)
            {
                message = String.Format("The current value {0} is less than the minimum allowed value of {1}",
                                        CurrentValue, MinimumValue);
            }
            else
            {
                message = "No error";
            }
            ErrorMessage = message;
        }
    }
}
