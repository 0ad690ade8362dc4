using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    ///     Represents a DataObject object that holds the value of a single result value from a data source.
    /// </summary>
    [Serializable]
    public class SingleResultsValue : DatabaseItem
    {
        /// <summary>
        /// Written to the stream as SingleResultsVersion so that later layouts can be told apart on
        /// deserialization.
        /// </summary>
        private const int VERSION = 1;

        private readonly int m_expectedResultsId;
        private readonly int m_itemNumber;
        private readonly int m_testCommandResultsId;
        private readonly string m_title;
        private readonly string m_value;

        /// <summary>
        ///     Instantiate an instance of a SingleResultsValue.
        /// </summary>
        /// <param name="databaseId">
        ///     The database ID of this object.
        /// </param>
        /// <param name="testCommandResultsId">
        ///     The ID of the results.
        /// </param>
        /// <param name="expectedResultsId">
        ///     The ID of the expected value.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <param name="itemNumber">
        ///     The item number.
        /// </param>
        /// <param name="title">
        ///     The title.
        /// </param>
        public SingleResultsValue( int databaseId, int testCommandResultsId, int expectedResultsId,
                                   string value, int itemNumber, string title ) : base( databaseId )
        {
            m_testCommandResultsId = testCommandResultsId;
            m_expectedResultsId = expectedResultsId;
            m_value = value;
            m_itemNumber = itemNumber;
            m_title = title;
        }

        /// <summary>
        ///     Restores a SingleResultsValue object from a SerializationInfo and StreamingContext.
        /// </summary>
        /// <param name="info">The SerializationInfo object.</param>
        /// <param name="context">The StreamingContext object.</param>
        protected SingleResultsValue( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
            // The stored version is read but not used to branch. Every field below is expected
            // under the version 1 names.
            int version = info.GetInt32( "SingleResultsVersion" );

            m_testCommandResultsId = info.GetInt32( "TestCommandResultsId" );
            m_expectedResultsId = info.GetInt32( "ExpectedResultsId" );
            // GetString returns null if a null value was serialized, so Value and Title can
            // round-trip as null.
            m_value = info.GetString( "Value" );
            m_itemNumber = info.GetInt32( "ItemNumber" );
            m_title = info.GetString( "Title" );
        }

        #region Properties

        /// <summary>
        ///     The title.
        /// </summary>
        public string Title
        {
            get { return m_title; }
        }

        /// <summary>
        ///     Gets the test results id that identifies the TestResultsAndValidity associated with this SingleResultsValue.
        /// </summary>
        /// <value>The test results id that identifies the TestResultsAndValidity object associated with this SingleResultsValue.</value>
        public int TestCommandResultsId
        {
            get { return m_testCommandResultsId; }
        }

        /// <summary>
        ///     Gets the expected results id that identifies the ExpectedResultsValues associated with this SingleResultsValue.
        /// </summary>
        /// <value>The expected results id that identifies the ExpectedResultsValues object associated with this SingleResultsValue.</value>
        public int ExpectedResultsId
        {
            get { return m_expectedResultsId; }
        }

        /// <summary>
        ///     Gets the actual value from the results.
        /// </summary>
        /// <value>The actual value from the results.</value>
        public string Value
        {
            get { return m_value; }
        }

        /// <summary>
        ///     Gets the actual position of this SingleResultsValue object within its array.
        /// </summary>
        /// <value>The actual position of this SingleResultsValue object within its array.</value>
        /// <remarks>
        ///     See <see cref="ExpectedResultsValue.ItemNumber" /> for more information on how this number is used to
        ///     identify arrays.
        /// </remarks>
        public int ItemNumber
        {
            get { return m_itemNumber; }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Serializes the SingleResultsValue into a SerializationInfo.
        /// </summary>
        /// <param name="info">The SerializationInfo to be fille with data.</param>
        /// <param name="context">The StreamingContext representing the destination for the serialization.</param>
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            // The key names here must stay in step with the deserialization constructor. A renamed
            // key makes deserialization throw.
            info.AddValue( "SingleResultsVersion", VERSION );
            info.AddValue( "TestCommandResultsId", m_testCommandResultsId );
            info.AddValue( "ExpectedResultsId", m_expectedResultsId );
            info.AddValue( "Value", m_value );
            info.AddValue( "ItemNumber", m_itemNumber );
            info.AddValue( "Title", m_title );
            // The base fields are added after this class's fields. Order does not matter to
            // SerializationInfo, but the keys must not collide with the base class's keys.
            base.GetObjectData( info, context );
        }

        /// <summary>
        ///     Copys this SingleResultsValue iwth a new instance.
        /// </summary>
        /// <returns>A new instance of this SingleResultsValue.</returns>
        public SingleResultsValue Copy()
        {
            // Relies on GeneralUtilities.GetCopy, which goes through the serialization members
            // above. Any field left out of GetObjectData is lost in the copy.
            return GeneralUtilities.GetCopy( this );
        }

        #endregion
    }
}
