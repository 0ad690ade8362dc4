/*
 * Names three database kinds, with Unknown as zero, and a contract for reading and writing
 * grouped, named string property values.
 */
using System.Collections.Generic;

namespace TaldaVo.ConnectLink.Common.Database
{
    public enum DatabaseType
    {
        Unknown,
        SqlClient,
        SqliteClient
    }

    public interface IDatabaseSerializable
    {
        string GroupName { get; }

        void SetPropertyValue(string propertyName, string propertyValue);

        List<KeyValuePair<string, string>> GetPropertyValues();
    }
}
