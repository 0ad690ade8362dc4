/*
 * Parses the current text as a float and checks it against an inclusive maximum, updating
 * CurrentValue and ErrorMessage on each change.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
	[Serializable]
	public class FloatMaxParameterValidity : NumericMaxParameterValidity<float>
	{
		public FloatMaxParameterValidity(int databaseId, float maximumValue) : base(databaseId, maximumValue)
		{
		}

		protected FloatMaxParameterValidity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public FloatMaxParameterValidity Copy()
		{
			return GeneralUtilities.GetCopy(this);
		}

		protected override void CurrentValueChanged()
		{
			bool success;
            float value;

			// On a failed parse CurrentValue keeps its previous value, so CurrentValueIsValid
			// reports on the last value that parsed.
			success = Single.TryParse(CurrentValueString, out value);

			if (success)
			{
                CurrentValue = value;
				SetErrorMessage();
			}
			else
			{
				ErrorMessage = "Value is not of the correct type.";
			}
		}

		public override bool IsValidValue(float value)
		{
			// The bound is inclusive: with a maximum of 10, the value 10 is valid and 10.5 is not.
			return (value <= MaximumValue);
		}

		public override bool CurrentValueIsValid()
		{
			return (CurrentValue <= MaximumValue);
		}

		private void SetErrorMessage()
		{
			string message;

			if (CurrentValue > MaximumValue)
			{
				message = string.Format("The current value {0} is greater than the maximum allowed value of {1}", CurrentValue, MaximumValue);
			}
			else
			{
				message = "No error";
			}

			ErrorMessage = message;
		}
	}

}
