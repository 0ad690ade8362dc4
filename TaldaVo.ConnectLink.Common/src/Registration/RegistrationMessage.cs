/*
 * Pairs a registration status with user-facing text, either supplied by the caller or looked up
 * through LocaleSelector from a fixed key per status. The text is set only in the constructors, so
 * later changes to Status or Data leave Message unchanged.
 */
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Locale;

namespace TaldaVo.ConnectLink.Common.Registration
{
    public class RegistrationMessage
    {
        public RegStatus Status { get; set; }
        public string Message { get; private set; }
        public string Data { get; set; }

        /// <summary>
        /// Data is still null when GetMessage runs here, so SERIAL_ALREADY_REGISTERED gets the
        /// plain text without any details.
        /// </summary>
        public RegistrationMessage(RegStatus status)
        {
            Status = status;
            Message = GetMessage(status);
        }

        /// <summary>
        /// Uses the caller's text as is and skips the locale lookup; Data stays null.
        /// </summary>
        public RegistrationMessage(RegStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public RegistrationMessage(string data, RegStatus status)
        {
            Status = status;
            // Data must be assigned before GetMessage runs, because the SERIAL_ALREADY_REGISTERED
            // case reads it to choose and fill the formatted text.
            Data = data;
            Message = GetMessage(status);
        }

        /// <summary>
        /// Maps each status to one locale key and returns the looked-up text; a status without a
        /// case below yields an empty string instead of a lookup.
        /// </summary>
        private string GetMessage(RegStatus status)
        {
            switch (status)
            {
                case RegStatus.INVALID_USER_OR_PASSWORD:
                    return LocaleSelector.GetValue("Registration_InvalidLogin");
                case RegStatus.USER_NOT_VALIDATED:
                    return LocaleSelector.GetValue("Registration_NotValidated");
                case RegStatus.USER_SUCCESS:
                    return LocaleSelector.GetValue("Registration_SuccessLogin");
                case RegStatus.USER_REGISTERED:
                    return LocaleSelector.GetValue("Registration_SuccessUser");
                case RegStatus.USER_ALREADY_REGISTERED:
                    return LocaleSelector.GetValue("Registration_InvalidUser");
                case RegStatus.New:
                    return LocaleSelector.GetValue("Registration_New");
                case RegStatus.SERIAL_REGISTERED:
                    return LocaleSelector.GetValue("Registration_SuccessRegister");
                case RegStatus.GROUP_REGISTERED:
                    return LocaleSelector.GetValue("Registration_SuccessGroup");
                case RegStatus.GROUP_UNREGISTERED:
                    return LocaleSelector.GetValue("Registration_SuccessUngroup");
                case RegStatus.SERIAL_NICKNAME_UPDATED:
                    return LocaleSelector.GetValue("Registration_SuccessNickname");
                case RegStatus.INVALID_GROUP:
                    return LocaleSelector.GetValue("Registration_InvalidGroup");
                case RegStatus.INVALID_SERIAL:
                    return LocaleSelector.GetValue("Registration_InvalidSerial");
                case RegStatus.SERIAL_ALREADY_REGISTERED:
                    // With Data set to "X", string.Format inserts "X" into the format items of the
                    // _Data template; null or empty Data selects the plain template.
                    return string.IsNullOrEmpty(Data) ? LocaleSelector.GetValue("Registration_SerialExists") : string.Format(LocaleSelector.GetValue("Registration_SerialExists_Data"), Data);
                case RegStatus.INVALID_SERIAL_FORMAT_FOR_PRODUCT:
                    return LocaleSelector.GetValue("Registration_SerialFailed");
                case RegStatus.INVALID_PRODUCT:
                    return LocaleSelector.GetValue("Registration_InvalidProduct");
                case RegStatus.UNKNOWN_STATUS:
                    return LocaleSelector.GetValue("Registration_UnknownStatus");
                case RegStatus.GENERIC_SUCCESS:
                    return LocaleSelector.GetValue("Registration_GenericSuccess");
                case RegStatus.TIMEOUT:
                    return LocaleSelector.GetValue("Registration_Timeout");
                // These distinct failure statuses share one generic failure text, so a caller that
                // must tell them apart has to check Status, not Message.
                case RegStatus.DEFAULT:
                case RegStatus.GENERIC_FAIL:
                case RegStatus.GROUP_ALREADY_REGISTERED:
                case RegStatus.GROUP_ALREADY_UNREGISTERED:
                case RegStatus.INVALID_INPUT:
                    return LocaleSelector.GetValue("Registration_GenericFail");
                default:
                    return string.Empty;
            }
        }
    }
}
