/*
 * Accepts a parameter only when its current text equals one expected string; every value change
 * rewrites ErrorMessage, and validity is checked on demand against the current text.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Class for a value that has a single valid value.
    /// </summary>
    [Serializable]
    public class SingleValueParameterValidity : ParameterValidity
    {
        /// <summary>
        /// Fixed at construction and kept through serialization under "ValidValue".
        /// </summary>
        private readonly string m_validValue;

        public SingleValueParameterValidity(int databaseId, string validValue): base(databaseId)
        {
            // A null or empty expected value is stored as GeneralUtilities.InvalidString.
            if (! string.IsNullOrEmpty(validValue))
            {
                m_validValue = validValue;
            }
            else
            {
                m_validValue = GeneralUtilities.InvalidString;
            }
        }

        protected SingleValueParameterValidity(SerializationInfo info, StreamingContext context): base(info, context)
        {
            m_validValue = info.GetString("ValidValue");
        }

        public string ValidValue
        {
            get { return m_validValue; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ValidValue", m_validValue);
            base.GetObjectData(info, context);
        }

        protected override void CurrentValueChanged()
        {
            SetErrorMessage();
        }

        public bool IsValidValue(string value)
        {
            // Ordinal, case-sensitive comparison: with the expected value "ON", both "on" and "ON
            // " fail.
            return (value == m_validValue);
        }


        public override bool CurrentValueIsValid()
        {
                // CurrentValueString is read on each call, so the result follows the latest value.
                return (CurrentValueString == m_validValue);
             
        }

        public SingleValueParameterValidity Copy()
        {
            return GeneralUtilities.GetCopy(this);
        }

        private void SetErrorMessage()
        {
            string message;

            // With expected "ON" and current "OFF", the message names both values; a match sets
            // "No error".
            if (CurrentValueString != m_validValue)
            {
                message = string.Format("The current value {0} is not equal to the valid value {1}.", CurrentValueString, m_validValue);
            }
            else
            {
                message = "No error";
            }

            ErrorMessage = message;
        }
    }

}
