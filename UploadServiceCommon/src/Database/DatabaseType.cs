/*
 * Selects which database client kind an adapter or writer targets.
 */
namespace UploadServiceCommon.Database
{
    public enum DatabaseType
    {
        Unknown,
        SqlClient,
        SqliteClient
    }
}
