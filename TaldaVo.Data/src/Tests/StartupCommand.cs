using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// A <see cref="StartupCommand"/> is used to setup a system device and some aspect of its internal
    /// state.
    /// </summary>
    [Serializable]
    public class StartupCommand : TestCommand
    {
        #region Constants

        /// <summary>
        /// Written so the deserializer can detect the stream layout; this class adds no fields of
        /// its own.
        /// </summary>
        private const int VERSION = 1;

        #endregion
        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandInfo">Struct containing information about this command.</param>
        public StartupCommand( CommandInfo commandInfo ) : base( commandInfo )
        {
        }

        #endregion

        #region Deserialization Constructor

        protected StartupCommand( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
            // Only the version is read; all command state comes from the base constructor.
            int version = info.GetInt32( "StartupCommandVersion" );
        }

        #endregion

        #region Public Members

        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "StartupCommandVersion", VERSION );
            base.GetObjectData( info, context );
        }

        /// <summary>
        /// Gets an empty instance of the <see cref="StartupCommand"/> class.
        /// </summary>
        public static StartupCommand Empty { get { return new StartupCommand( CommandInfo.Empty ); } }

        /// <summary>
        /// Constructs a duplicate copy of this object.
        /// </summary>
        /// <returns>A duplicate copy of this object.</returns>
        public StartupCommand Copy()
        {
            return GeneralUtilities.GetCopy<StartupCommand>( this );
        }

        #endregion
    }
}
