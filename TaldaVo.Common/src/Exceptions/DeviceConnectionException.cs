#region Using Directives

using System;
using System.Runtime.Serialization;

#endregion Using Directives

namespace TaldaVo.Common.Exceptions
    {
    /// <summary>
    /// The exception that is thrown when does not exist the device connection.
    /// </summary>
    [Serializable]
    public class DeviceConnectionException : DeviceException
        {
        // Constructor
        #region Ctors and Dtor

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceConnectionException"/> class, specify a message that describes the error and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">String that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public DeviceConnectionException(String message, Exception innerException)
            : base(message, innerException)
            {
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceConnectionException"/> class, identify the source of the error and specify a message that describes the error and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="taldaVoDeviceKey">A language-independent unique string, some value that identify the device which cause the error.</param>
        /// <param name="deviceId">A language-independent unique string, some value that identify the device which cause the error.</param>
        /// <param name="message">String that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public DeviceConnectionException(String taldaVoDeviceKey, String deviceId, String message, Exception innerException)
            : base(taldaVoDeviceKey, deviceId, message, innerException)
            {
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceConnectionException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected DeviceConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
            {
            }

        #endregion Ctors and Dtor
        }
    }
