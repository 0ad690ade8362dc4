namespace TaldaVo.Data.Calibration
{
   using System;
   using System.Runtime.Serialization;
   using System.Security.Permissions;
         
   using TaldaVo.Data.Base;

   /// <summary>
   /// The CalibrationCoefficientLimits class represents a set of limits that are set for each hardware version.
   /// </summary>
   [Serializable()]
   public class CalibrationCoefficientLimits : DatabaseItem
   {
      #region Constants

      /// <summary>
      /// The constant for the CalibrationCoefficientLimits version.
      /// </summary>
      private const int VERSION = 1;

      #endregion Constants

      #region Private Fields

      /// <summary>
      /// All limits are readonly and set once, so the class has no setters and changes require a
      /// new instance.
      /// </summary>
      private readonly int mChannelNumber;

      private readonly int mHardwareVersionId;

      private readonly double mMaximumCoefficientError;

      private readonly double mMaximumCoefficientErrorAttenuated;

      private readonly double mMinimumCoefficientError;

      private readonly double mMinimumCoefficientErrorAttenuated;

      #endregion Private Fields

      #region Create

      /// <summary>
      /// A parameterized constructor for creating a CalibrationCoefficientLimits object.
      /// </summary>
      /// <param name="databaseId">The database id.</param>
      /// <param name="hardwareVersionId">The hardware version id.</param>
      /// <param name="channelNumber">The channel number.</param>
      /// <param name="minimumCoefficientError">The minimum coefficient error.</param>
      /// <param name="maximumCoefficientError">The maximum coefficient error.</param>
      /// <param name="minimumCoefficientErrorAttenuated">The minimum coefficient error used when attenuation is enabled.</param>
      /// <param name="maximumCoefficientErrorAttenuated">The maximum coefficient error used when attenuation is enabled.</param>
      public CalibrationCoefficientLimits(int databaseId, int hardwareVersionId, int channelNumber, double minimumCoefficientError, double maximumCoefficientError, double minimumCoefficientErrorAttenuated, double maximumCoefficientErrorAttenuated)
         : base(databaseId)
      {
         mHardwareVersionId = hardwareVersionId;
         mChannelNumber = channelNumber;

         mMinimumCoefficientError = minimumCoefficientError;
         mMaximumCoefficientError = maximumCoefficientError;

         mMinimumCoefficientErrorAttenuated = minimumCoefficientErrorAttenuated;
         mMaximumCoefficientErrorAttenuated = maximumCoefficientErrorAttenuated;
      }

      #endregion Create

      #region Serialization

      /// <summary>
      /// Initializes a new instance of the <see cref="CalibrationCoefficientLimits"/> class.
      /// </summary>
      /// <param name="info">The serialized data.</param>
      /// <param name="context">The context.</param>
      protected CalibrationCoefficientLimits(SerializationInfo info, StreamingContext context)
         : base(info, context)
      {
         // The version is read but not used to vary the fields read; a later format change must
         // branch here.
         int version = 0;

         version = info.GetInt32("CalibrationCoefficientLimitsVersion");

         mHardwareVersionId = info.GetInt32("HardwareVersionId");
         mChannelNumber = info.GetInt32("ChannelNumber");
         // Keys must match GetObjectData exactly; a missing key throws on deserialization.
         mMinimumCoefficientError = info.GetDouble("MinimumCoefficientError");
         mMaximumCoefficientError = info.GetDouble("MaximumCoefficientError");
         mMinimumCoefficientErrorAttenuated = info.GetDouble("MinimumCoefficientErrorAttenuated");
         mMaximumCoefficientErrorAttenuated = info.GetDouble("MaximumCoefficientErrorAttenuated");
      }

      #endregion Serialization

      #region Public Properties

      /// <summary>
      /// The hardware version id getter.
      /// </summary>
      public int HardwareVersionId
      {
         get
         {
            return mHardwareVersionId;
         }
      }

      /// <summary>
      /// The channel number getter.
      /// </summary>
      public int ChannelNumber
      {
         get
         {
            return mChannelNumber;
         }
      }

      /// <summary>
      /// The minimum coefficenet error getter.
      /// </summary>
      public double MinimumCoefficientError
      {
         get
         {
            return mMinimumCoefficientError;
         }
      }

      /// <summary>
      /// The maximum coefficient error getter.
      /// </summary>
      public double MaximumCoefficientError
      {
         get
         {
            return mMaximumCoefficientError;
         }
      }
      
      /// <summary>
      /// The minimum coefficient error when attenuation is enabled.
      /// </summary>
      public double MinimumCoefficientErrorAttenuated
      {
         get
         {
            return mMinimumCoefficientErrorAttenuated;
         }
      }

      /// <summary>
      /// The maximum coefficient error when attenuation is enabled.
      /// </summary>
      public double MaximumCoefficientErrorAttenuated
      {
         get
         {
            return mMaximumCoefficientErrorAttenuated;
         }
      }

      #endregion Public Properties

      #region ISerializable Members

      /// <summary>
      /// Serializes the data in this object.
      /// </summary>
      /// <param name="info">The serialized data.</param>
      /// <param name="context">The context.</param>
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         // Version is written as an int here, matching the GetInt32 read in the serialization
         // constructor.
         info.AddValue("CalibrationCoefficientLimitsVersion", VERSION);

         info.AddValue("HardwareVersionId", mHardwareVersionId);
         info.AddValue("ChannelNumber", mChannelNumber);
         info.AddValue("MinimumCoefficientError", mMinimumCoefficientError);
         info.AddValue("MaximumCoefficientError", mMaximumCoefficientError);
         info.AddValue("MinimumCoefficientErrorAttenuated", mMinimumCoefficientErrorAttenuated);
         info.AddValue("MaximumCoefficientErrorAttenuated", mMaximumCoefficientErrorAttenuated);

         base.GetObjectData(info, context);
      }

      #endregion ISerializable Members
   }
}
