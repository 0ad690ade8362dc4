/*
 * Exception tied to a device, carrying a device key and a device id string. The four-argument
 * constructor replaces a null or empty value with GeneralUtilities.InvalidString. The two-argument
 * form sets both to InvalidString outright. Both strings are serialized as "DeviceId" and
 * "DeviceKey".
 */
using System.Runtime.Serialization;

namespace TaldaVo.Common.Exceptions {
    [System.Serializable]
    public class DeviceException : System.Exception {
        #region Fields

        /// <summary>
        /// Backs DeviceIdString and is written under the key "DeviceId".
        /// </summary>
        private readonly string m_idstring;
        private readonly string m_taldaVoDeviceKey;

        #endregion

        #region Constructors

        /// <summary>
        /// The order is key, then id string, then message; all three are strings, so swapped
        /// arguments compile.
        /// </summary>
        public DeviceException(string taldaVoDeviceKey, string deviceIdString, string message,
                               System.Exception innerException)
            : base(message, innerException) {
            if (!string.IsNullOrEmpty(taldaVoDeviceKey)) {
                m_taldaVoDeviceKey = taldaVoDeviceKey;
            } else {
                m_taldaVoDeviceKey = GeneralUtilities.InvalidString;
            }

            if (!string.IsNullOrEmpty(deviceIdString)) {
                m_idstring = deviceIdString;
            } else {
                m_idstring = GeneralUtilities.InvalidString;
            }
        }

        /// <summary>
        /// Used when no device is known; both device fields get the InvalidString placeholder.
        /// </summary>
        public DeviceException(string message, System.Exception innerException)
            : base(message, innerException) {
            m_taldaVoDeviceKey = GeneralUtilities.InvalidString;
            m_idstring = GeneralUtilities.InvalidString;
        }

        /// <summary>
        /// Unlike the other exceptions here, this serialization constructor is public.
        /// </summary>
        public DeviceException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            m_idstring = info.GetString("DeviceId");
            m_taldaVoDeviceKey = info.GetString("DeviceKey");
        }

        #endregion

        #region Properties

        public string DeviceIdString {
            get { return m_idstring; }
        }

        public string TaldaVoDeviceKey {
            get { return m_taldaVoDeviceKey; }
        }

        #endregion

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("DeviceId", m_idstring);
            info.AddValue("DeviceKey", m_taldaVoDeviceKey);
            base.GetObjectData(info, context);
        }
    }
}
