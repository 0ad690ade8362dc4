/*
 * Wraps a generic ItemType record as a serializable command-target type and maps its Name onto the
 * TestCommandTargetType enum.
 */
namespace TaldaVo.Data.Tests
{
    using System;
    using System.Runtime.Serialization;

    using TaldaVo.Common;
    using TaldaVo.Data.Base;

    [Serializable]
    public class CommandTargetType : ItemType
    {
        public CommandTargetType(Int32 databaseId, String name, String description)
            : base(databaseId, name, description)
        { }

        /// <summary>
        /// Converts a plain ItemType by passing its ItemId as the database id, so the new object
        /// keeps the same identity, name and description.
        /// </summary>
        public CommandTargetType(ItemType itemType)
            : this(itemType.ItemId, itemType.Name, itemType.Description)
        { }

        #region Serialization and deserialization

        public CommandTargetType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region class properties and methods

        public static CommandTargetType Empty
        {
            get
            {
                // A new instance is built on every access, so callers never share or mutate one
                // common empty value.
                return new CommandTargetType(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);
            }
        }

        public TestCommandTargetType TargetTypeValue
        {
            get
            {
                // Enum.Parse is case-sensitive here, so any name that does not match a member
                // exactly, including null or empty, throws and ends up as Unknown.
                try
                { return (TestCommandTargetType)Enum.Parse(typeof(TestCommandTargetType), this.Name); }
                catch
                { return TestCommandTargetType.Unknown; }
            }
        }

        public CommandTargetType Copy()
        {
            return GeneralUtilities.GetCopy(this);
        }
        #endregion
    }
}
