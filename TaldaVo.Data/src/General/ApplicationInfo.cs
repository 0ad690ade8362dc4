/*
 * Represents an application as a named, described VersionContainer of ApplicationVersion items,
 * with serialization, copying and validation layered on the base class. Both constructors set
 * ClassName because deserialization runs the protected constructor, not the public one.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.General
{
    [Serializable]
    public class ApplicationInfo : VersionContainer<ApplicationVersion>
    {
		private const int VERSION = 1;

        public ApplicationInfo(int databaseId, String name, String description)
            : base(databaseId, name, description)
		{
			ClassName = "ApplicationInfo";
        }

        public ApplicationInfo(ItemType appInfo)
            : this(appInfo.ItemId, appInfo.Name, appInfo.Description)
        {
        }

        protected ApplicationInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
			ClassName = "ApplicationInfo";
            int version = info.GetInt32("ApplicationVersion"); 
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stores this class's format number under the ApplicationVersion key, which the
            // protected constructor reads back, ahead of the base data.
            info.AddValue("ApplicationVersion", VERSION);
            base.GetObjectData(info, context);
        }

        public static ApplicationInfo Empty
        {
            get
            {
                // Returns a new instance on each call, filled with the invalid sentinel values, so
                // changing one caller's copy affects no other.
                return new ApplicationInfo(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);
            }
        }

        public ApplicationInfo Copy()
        {
            return GeneralUtilities.GetCopy(this);
        }

        protected override ValidationResult ValidateInternal()
        {
            ValidationResult result = new ValidationResult("ApplicationInfo", "An application");
            ValidationResult baseResult = base.ValidateInternal();
            // Only an invalid base result is merged in. A valid base result leaves this result as
            // it was created.
            if (baseResult.IsInvalid)
            {
                ValidationResult.CombineResults(result, baseResult);
            }
            return result;
        }
    }
}
