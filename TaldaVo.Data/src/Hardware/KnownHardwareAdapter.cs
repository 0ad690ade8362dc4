using System;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Provides functionality to retrieve known hardware based on the database
    /// </summary>
    public class KnownHardwareAdapter : ObjectAdapterBase
    {
        /// <summary>
        /// NoFilterStr (null) means the serial number is not filtered on.
        /// </summary>
        private readonly string mSerialNumberFilter;
        private readonly int mHardwareVersionIdFilter = NoFilterInt;
        private readonly int mKnownHardwareIdFilter = NoFilterInt;

        /// <summary>
        /// Initializes a new instance of the <see cref="KnownHardwareAdapter"/> class.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        /// <param name="knownHardwareIdFilter">The known hardware id filter.</param>
        /// <param name="hardwareVersionIdFilter">The hardware version id filter.</param>
        /// <param name="serialNumberFilter">The serial number filter.</param>
        public KnownHardwareAdapter(string connection, int knownHardwareIdFilter, int hardwareVersionIdFilter, string serialNumberFilter)
            : base(connection)
        {
            mKnownHardwareIdFilter = knownHardwareIdFilter;
            mHardwareVersionIdFilter = hardwareVersionIdFilter;
            mSerialNumberFilter = serialNumberFilter;
            // At most one filter may be set. Passing NoFilterInt for both ids and NoFilterStr for
            // the serial number selects all hardware.
            int filterCount = 0;
            if (mKnownHardwareIdFilter != NoFilterInt)
            {
                filterCount++;
            }
            if (mHardwareVersionIdFilter != NoFilterInt)
            {
                filterCount++;
            }
            // NoFilterStr is null, so this test is true for any non-null string, including an
            // empty one.
            if (mSerialNumberFilter != NoFilterStr)
            { filterCount++; }
            if (filterCount > 1)
            {
                throw new ArgumentOutOfRangeException("filters", "Too many filters provided. Maximum allowed: 1");
            }
        }

        public static int NoFilterInt { get { return -1; } }

        public static string NoFilterStr { get { return null; } }

        /// <summary>
        /// Gets the name of the command text.
        /// </summary>
        /// <value>The name of the command text.</value>
        protected override string CommandText
        {
            get { return "usp_GetKnownHardware"; }
        }

        /// <summary>
        /// Gets the hardware.
        /// </summary>
        /// <returns>Read-only collection of hardware.</returns>
        public ReadOnlyCollection<KnownHardware> GetHardware()
        {
            // An empty result throws instead of returning an empty collection, so callers must
            // handle ItemNotFoundException.
            DataRow[] rows = ResultsTable.Select();
            if (rows.Length == 0)
            {
                throw new ItemNotFoundException("KnownHardware", "Unable to locate hardware");
            }

            Collection<KnownHardware> results = new Collection<KnownHardware>();
            foreach (DataRow row in rows)
            {
                // These direct casts assume the columns are non-null and of exactly these types; a
                // DBNull value throws InvalidCastException.
                int knownHardwareId = (int)row["Id"];
                int hardwareVersionId = (int)row["HardwareVersionId"];
                string serialNumber = (string)row["SerialNumber"];
                results.Add(new KnownHardware(knownHardwareId, hardwareVersionId, serialNumber));
            }

            return new ReadOnlyCollection<KnownHardware>(results);
        }

        /// <summary>
        /// Gets the parameters to send to the command execution
        /// </summary>
        /// <param name="command">The command being executed</param>
        /// <returns>Collection of data parameters</returns>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            // All three parameters are always sent; unused id filters go as -1, and the procedure
            // has to treat that value as meaning no filter.
            Collection<IDataParameter> parms = new Collection<IDataParameter>();
            IDataParameter parm = command.CreateParameter();
            parm.ParameterName = "KnownHardwareId";
            parm.Value = mKnownHardwareIdFilter;
            parms.Add(parm);
            parm = command.CreateParameter();
            parm.ParameterName = "HardwareVersionId";
            parm.Value = mHardwareVersionIdFilter;
            parms.Add(parm);
            parm = command.CreateParameter();
            parm.ParameterName = "SerialNumber";
            // A null serial number has to become DBNull.Value, because ADO.NET does not send a
            // null Value as SQL NULL.
            if (mSerialNumberFilter == null)
            {
                parm.Value = DBNull.Value;
            }
            else
            {
                parm.Value = mSerialNumberFilter;
            }
            parms.Add(parm);
            return parms;
        }
    }
}
