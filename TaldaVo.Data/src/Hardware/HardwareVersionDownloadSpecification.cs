/*
 * Serializable database item that pairs an id with whether a single board or a whole device is
 * meant, carrying that download type through custom serialization next to the fields the base
 * class stores.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    [Serializable]
    public class HardwareVersionDownloadSpecification : DatabaseItem
    {
        #region Ennums
        public enum DownloadType
        {
            Board,
            Device
        }
        #endregion

        private readonly DownloadType m_downloadType;

        #region Construction

        public HardwareVersionDownloadSpecification( int id, DownloadType downloadType ) : base( id )
        {
            m_downloadType = downloadType;
        }

        protected HardwareVersionDownloadSpecification( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            // Reads the key that GetObjectData writes; the two names must stay identical, since a
            // missing key makes SerializationInfo throw SerializationException.
            m_downloadType = ( DownloadType )info.GetValue( "DownloadType", typeof( DownloadType ) );
        }

        #endregion
       
        public DownloadType HardwareVersionDownloadType { get { return m_downloadType; } }

        #region Public Members

        /// <summary>
        /// The key is the id as text, so an ItemId of 42 gives "42".
        /// </summary>
        public override string Key { get { return ItemId.ToString(); } }

        #endregion

        #region Public Functions

        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            // The download type is written before base.GetObjectData adds the inherited fields.
            info.AddValue( "DownloadType", m_downloadType );
            base.GetObjectData( info, context );
        }

        protected override ValidationResult ValidateInternal()
        {
            // No field is inspected here; the result carries only this fixed name and description.
            ValidationResult result = new ValidationResult( "HardwareVersionDownloadSpecification", "Specifies the information about a hardware item to retrieve from the database." );
            return result;
        }
        #endregion
    }
}
