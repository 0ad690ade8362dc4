/*
 * Maps data rows to two item types that share the id, name and description columns handled by
 * ItemTypeMapper. DataClassification carries nothing more. CommandInfo adds a command number,
 * target, target command name, parameter string and continue-on-fail flag. Each mapper names its
 * own column prefix through the four overrides and builds its result from MapItemData.
 */
using System;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Data.Base;
namespace TaldaVo.Data.Tests
{
    public class DataClassificationMapper : ItemTypeMapper<DataClassification>
    {
        protected override string IdColumnName { get { return "DataClassificationId"; } }
        protected override string DescriptionColumnName { get { return "DataClassificationDescription"; } }
        protected override string NameColumnName { get { return "DataClassificationName"; } }
        protected override string MappedClassName { get { return "DataClassification"; } }

        public override DataClassification Read(DataRow row)
        {
            // DataClassification needs no columns beyond the shared three.
            return new DataClassification(MapItemData(row));
        }
    }

    public class CommandInfoMapper : ItemTypeMapper<CommandInfo>
    {
        protected override string IdColumnName { get { return "CommandId"; } }
        protected override string DescriptionColumnName { get { return "CommandDescription"; } }
        protected override string NameColumnName { get { return "CommandName"; } }
        protected override string MappedClassName { get { return "Command"; } }

        public override CommandInfo Read(DataRow row)
        {
            // Each extra column is tested for DBNull first. Nulls become
            // GeneralUtilities.InvalidInt or InvalidString, and a null ContinueOnFail becomes
            // false. The CommandName property is filled from the TargetCommandName column, while
            // the inherited Name comes from the CommandName column through MapItemData.
            CommandInfo info = new CommandInfo(MapItemData(row))
                                {
                                    CommandNumber = DBNull.Value == row["CommandNumber"] ?
                                                        GeneralUtilities.InvalidInt :
                                                        (int)row["CommandNumber"],
                                    TargetName = DBNull.Value == row["TargetName"] ?
                                                        GeneralUtilities.InvalidString :
                                                        (string)row["Targetname"],
                                    CommandName = DBNull.Value == row["TargetCommandName"] ?
                                                        GeneralUtilities.InvalidString :
                                                        (string)row["TargetCommandName"],
                                    ParameterString = DBNull.Value == row["ParameterString"] ?
                                                        GeneralUtilities.InvalidString :
                                                        (string)row["ParameterString"],
                                    ContinueOnFail = DBNull.Value == row["ContinueOnFail"] ? false : (bool)row["ContinueOnFail"]
                                };
            return info;
        }
    }

    [Serializable]
    public class CommandInfo : Base.ItemType
    {
        private bool m_continueOnFail;

        /// <summary>
        /// Copies id, name and description from the given ItemType and sets the four extra values
        /// to the invalid sentinels; ContinueOnFail starts false as the field default.
        /// </summary>
        public CommandInfo(Base.ItemType itemType)
            : base(itemType.ItemId, itemType.Name, itemType.Description)
        {
            this.CommandNumber = GeneralUtilities.InvalidInt;
            this.TargetName = GeneralUtilities.InvalidString;
            this.CommandName = GeneralUtilities.InvalidString;
            this.ParameterString = GeneralUtilities.InvalidString;
        }

        public Int32 CommandNumber { get; set; }

        public String TargetName { get; set; }

        public String CommandName { get; set; }

        public String ParameterString { get; set; }

        public Boolean ContinueOnFail { get { return m_continueOnFail; } set { m_continueOnFail = value; } }

        public static CommandInfo Empty
        {
            // Each access builds a fresh instance with invalid id, name and description.
            get { return new CommandInfo(new ItemType(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString)); }
        }
    }
}
