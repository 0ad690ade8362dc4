/*
 * Describes one test command parameter: its name, data type, position number and an optional
 * ParameterValidity rule, plus the last value given as text. SetCurrentValue stores the text and
 * passes it to the rule. CurrentValueIsValid and GetValidityErrorMessage then report that rule's
 * verdict. With no rule, every value counts as valid and the message is "No error".
 */
using System;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    [Serializable]
    public class CommandParameter
    {
        private readonly Type m_dataType;
        private readonly String m_name;
        private readonly Int32 m_parameterNumber;
        private readonly ParameterValidity m_validity;
        private String m_valueString;

        public CommandParameter(String name, Type dataType, ParameterValidity validityType, Int32 number)
        {
            // A null or empty name is stored as GeneralUtilities.InvalidString.
            if (!String.IsNullOrEmpty(name))
            {
                m_name = name;
            }
            else
            {
                m_name = GeneralUtilities.InvalidString;
            }

            m_dataType = dataType;
            m_parameterNumber = number;
            m_validity = validityType;
            m_valueString = GeneralUtilities.InvalidString;
        }

        public Type DataType
        {
            get { return m_dataType; }
        }

        public String Name
        {
            get { return m_name; }
        }

        public Int32 Number
        {
            get { return m_parameterNumber; }
        }

        public ParameterValidity Validity
        {
            get { return m_validity; }
        }

        public String ValueString
        {
            get { return m_valueString; }
        }

        public void SetCurrentValue(String value)
        {
            // A null or empty value is stored as InvalidString and is not passed on, so the rule
            // keeps judging the last non-empty value it was given.
            if (!String.IsNullOrEmpty(value))
            {
                m_valueString = value;

                if (m_validity != null)
                {
                    m_validity.SetCurrentValue(value);
                }
            }
            else
            {
                m_valueString = GeneralUtilities.InvalidString;
            }
        }

        public Boolean CurrentValueIsValid()
        {
            Boolean valid = true;

            // With no rule attached, the method returns true for any value.
            if (m_validity != null)
            {
                valid = m_validity.CurrentValueIsValid();
            }
            return valid;
        }

        public String GetValidityErrorMessage()
        {
            if (m_validity != null)
            {
                return m_validity.ErrorMessage;
            }
            else
            {
                return "No error";
            }
        }
    }
}
