/*
 * Lets a settings object be read from and written to name/value rows.
 */
using System.Data.Common;
using System.Collections.Generic;

namespace UploadServiceCommon.Database
{
    public interface IDatabaseSerializable
    {
		/// <summary>
		/// Key of the SettingsGroup row the writer stores the values under.
		/// </summary>
		string GroupName { get; }
		void SetPropertyValue(string propertyName, string propertyValue);
		List<KeyValuePair<string, string>> GetPropertyValues();
    }
}
