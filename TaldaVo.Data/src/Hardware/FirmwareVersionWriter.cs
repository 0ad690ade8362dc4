/*
 * Writes FirmwareVersion items through "usp_CreateFirmwareVersion". The firmware type id is fixed
 * for each writer when it is constructed, and every other value comes from the item handed to
 * GetParameters. The constructor rejects a negative id and the InvalidInt marker, so every writer
 * that is built holds a usable type id.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    public class FirmwareVersionWriter : ObjectWriterBase<FirmwareVersion>
    {
        #region Lifetime mangement

        /// <summary>
        /// This starting value is always replaced in the constructor, or the constructor throws.
        /// </summary>
        private Int32 mFirmwareTypeId = GeneralUtilities.InvalidInt;

        public FirmwareVersionWriter(String connectionString, Int32 firmwareTypeId)
            : base(connectionString)
        {
            // For example, -1 throws ArgumentOutOfRangeException, as does the InvalidInt marker;
            // any other non-negative value, such as 0, is kept.
            if ( (firmwareTypeId < 0) || (GeneralUtilities.InvalidInt == firmwareTypeId) )
            {
                throw new ArgumentOutOfRangeException("firmwareTypeId");
            }

            mFirmwareTypeId = firmwareTypeId;
        }


        #endregion

        #region Command generation helpers

        protected override string CommandText
        {
            get
            {
                return "usp_CreateFirmwareVersion";
            }
        }

        /// <summary>
        /// Builds twelve named parameters whose names must match those the procedure declares. Some
        /// item properties are sent under other names: ItemId as FirmwareVersionId, ContainerId as
        /// FirmwareId, NetworkFolder as NetworkFolderPath and TimeStamp as Date.
        /// </summary>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command, FirmwareVersion item)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            IDataParameter parm;

            parm = command.CreateParameter();
            parm.ParameterName = "FirmwareVersionId";
            parm.Value = item.ItemId;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "FirmwareId";
            parm.Value = item.ContainerId;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "FirmwareTypeId";
            // The same type id given to the constructor goes with every item this writer sends.
            parm.Value = mFirmwareTypeId;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "VersionNumber";
            parm.Value = item.VersionNumber;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "Name";
            parm.Value = item.Name;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "FileName";
            parm.Value = item.FileName;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "NetworkFolderPath";
            parm.Value = item.NetworkFolder;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "UserManualName";
            parm.Value = item.UserManualName;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "VersionInfoFilePdf";
            parm.Value = item.VersionInfoFilePdf;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "VersionInfoFileRtf";
            parm.Value = item.VersionInfoFileRtf;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "Visibility";
            parm.Value = item.Visibility;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "Date";
            parm.Value = item.TimeStamp;
            parameters.Add(parm);

            return parameters;
        }

        #endregion
    }
}
