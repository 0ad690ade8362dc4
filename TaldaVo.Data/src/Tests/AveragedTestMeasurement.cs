using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Encapsulates an averaged test measurement as part of a loop.
    /// </summary>
    [Serializable()]
    public class AveragedTestMeasurement : TestMeasurement
    {
        private int m_averagedNumberOfSamples;

        /// <summary>
        /// Constructs a new instance of the <see cref="AveragedTestMeasurement"/>
        /// and initializes the instance using the supplied command information.
        /// </summary>
        /// <param name="commandInfo">specifies the command information object
        /// that serves as the basis for the test measurement.</param>
        public AveragedTestMeasurement(CommandInfo commandInfo) :
            base(commandInfo)
        {
            // The invalid marker means the sample count has not been set yet.
            m_averagedNumberOfSamples = GeneralUtilities.InvalidInt;
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="AveragedTestMeasurement"/>
        /// class from a serialized stream.  This constructor allows the class
        /// to implement the <see cref="ISerializable"/> interface.
        /// The constructor is called by the .NET serialization infrastructure
        /// when an instance of the an instance of <see cref="AveragedTestMeasurement"/>
        /// is created from a stream.
        /// </summary>
        /// <param name="info">specifies the serialization information that is
        /// stored in the serialization stream</param>
        /// <param name="context">specifies the streaming context associated
        ///  with the serialization</param>
        protected AveragedTestMeasurement (SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            m_averagedNumberOfSamples = info.GetInt32("AveragedNumberOfSamples");
        }

        #region properties
        /// <summary>
        /// Gets or sets the value of the number of averaged samples.  This value
        /// is used to populate the necessary and specific commands
        /// to the testdatalibrary.
        /// </summary>
        public int AveragedNumberOfSamples
        {
            get { return m_averagedNumberOfSamples; }
            set { m_averagedNumberOfSamples = value; }
        }
        #endregion

        /// <summary>
        /// Populates the information contained in the current instance into
        /// the supplied serialization information object - picked up when 
        /// the object is actually serialized.
        /// </summary> 
        /// <param name="info">specifies the serialization information that
        /// that is to contain the information contained in the current
        /// instance.</param>
        /// <param name="context">specifies the current streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only this class's field is added here; the base writes its own data after it.
            info.AddValue("AveragedNumberOfSamples", m_averagedNumberOfSamples);
            base.GetObjectData(info, context);
        }

        public SingleTestMeasurement ConvertToSingleMeasurement()
        {
            // Builds new command information from this measurement's fields; the sample count is
            // not carried over, as a single measurement has none.
            ItemType item = new ItemType(this.ItemId, this.Name, this.Description);
            CommandInfo commandInfo = new CommandInfo(item);
            commandInfo.CommandName = this.CommandName;
            commandInfo.CommandNumber = this.CommandNumber;
            commandInfo.ContinueOnFail = this.ContinueOnFail;
            commandInfo.ParameterString = this.ParameterString;
            commandInfo.TargetName = this.TargetName;
            
          SingleTestMeasurement measurement = new SingleTestMeasurement(commandInfo);
            // The acquisition type has no database id; only its name, taken from the Single
            // method, identifies it.
            MeasurementAcquisitionType type = new MeasurementAcquisitionType(GeneralUtilities.InvalidInt,
                MeasurementAcquisitionMethod.Single.ToString (), GeneralUtilities.InvalidString);
          
            measurement.SetAcquisitionType(type);
            // Expected results are added as the same objects, so the new measurement shares them
            // with this one.
            foreach (ExpectedResult result in this.ExpectedResults)
            {
                measurement.AddExpectedResult(result);
            }
            return measurement;
        }

    }
}
