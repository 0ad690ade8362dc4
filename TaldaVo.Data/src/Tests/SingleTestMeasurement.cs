/*
 * Concrete measurement that adds no members to TestMeasurement, only constructors for creating it
 * from a CommandInfo and for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace TaldaVo.Data.Tests
{
    [Serializable()]
    public class SingleTestMeasurement : TestMeasurement
    {
        public SingleTestMeasurement(CommandInfo commandInfo) : base(commandInfo) { }
        #region Serialization
        /// <summary>
        /// Deserialization constructor; it leaves restoring every field entirely to the base class.
        /// </summary>
        protected SingleTestMeasurement(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
