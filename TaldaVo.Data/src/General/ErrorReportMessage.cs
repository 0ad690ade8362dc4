using System;
using System.Runtime.Serialization;

namespace TaldaVo.Data.General
{
    /// <summary>
    /// Defines a error report message sent from a device manager client to the
    /// error report service.
    /// </summary>
    [Serializable]
    public class ErrorReportMessage : ISerializable
    {
        /// <summary>
        /// Written under the "ErrorReportMessageVersion" key so a receiver can tell which layout a
        /// message uses.
        /// </summary>
        private const int VERSION = 1;

        /// <summary>
        /// The time of the message in UTC.
        /// </summary>
        private readonly long mUtcTimeStamp;

        /// <summary>
        /// The Mac address of the host that had the exception.
        /// </summary>
        private readonly String mMacAddress;

        /// <summary>
        /// The comments from the user about the exception.
        /// </summary>
        private readonly String mUserComments;

        /// <summary>
        /// The exception that occured.
        /// </summary>
        private readonly Exception mExceptionData;

        #region Constructors

        /// <summary>
        /// Construct a default error report message.
        /// </summary>
        /// <param name="timeOfOccurance"></param>
        /// <param name="macAddress"></param>
        /// <param name="userComments"></param>
        /// <param name="exception"></param>
        public ErrorReportMessage(DateTime timeOfOccurance, String macAddress, String userComments, Exception exception)
        {
            // The time is converted to UTC and stored with ToBinary, which keeps the Kind flag.
            // DateTime.FromBinary turns it back into a DateTime. An Unspecified time is treated as
            // local when it is converted.
            this.mUtcTimeStamp = timeOfOccurance.ToUniversalTime().ToBinary();
            this.mMacAddress = macAddress;
            this.mUserComments = userComments;
            // The exception is kept as given, so it is serialized with the message and its whole
            // object graph must be serializable.
            this.mExceptionData = exception;
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ErrorReportMessage(SerializationInfo info, StreamingContext context)
        {
            // The version is read so a later layout can branch on it; only one layout exists, so
            // it is not used yet.
            int version = info.GetInt32("ErrorReportMessageVersion");

            this.mUtcTimeStamp = info.GetInt64("UtcTimeStamp");
            this.mMacAddress = info.GetString("MacAddress");
            this.mUserComments = info.GetString("UserComments");
            // Restored through the exception's own serialization constructor, so the exception
            // type must be available on the receiving side.
            this.mExceptionData = (Exception)info.GetValue("ExceptionData", typeof(Exception));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the time at which this message was created in UTC.
        /// </summary>
        public long UtcTimeStamp
        {
            // This is the ToBinary value, not ticks, so convert it with DateTime.FromBinary.
            get { return this.mUtcTimeStamp; }
        }

        /// <summary>
        /// Get the mac address of the host who's exception generated this message.
        /// </summary>
        public String MacAddress
        {
            get { return this.mMacAddress; }
        }

        /// <summary>
        /// Get the comments the user entered about the exception.
        /// </summary>
        public String UserComments
        {
            get { return this.mUserComments; }
        }

        /// <summary>
        /// Get the exception that caused this error report.
        /// </summary>
        public Exception ExceptionData
        {
            get { return this.mExceptionData; }
        }

        #endregion 

        #region ISerializable Members

        /// <summary>
        /// Exposes special object serialization information.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the ones read in the serialization constructor. This class has
            // no base layer to call.
            info.AddValue("ErrorReportMessageVersion", VERSION);

            info.AddValue("UtcTimeStamp", this.mUtcTimeStamp);
            info.AddValue("MacAddress", this.mMacAddress);
            info.AddValue("UserComments", this.mUserComments);
            info.AddValue("ExceptionData", this.mExceptionData);
        }

        #endregion
    }
}
