using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Adapter to retrieve a locator by serial number
    /// </summary>
    public class KnownLocatorAdapter : ObjectAdapterBase
    {
        /// <summary>
        /// Never null or blank once the constructor has finished.
        /// </summary>
        private readonly string mLocatorSerialNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="KnownLocatorAdapter"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string</param>
        /// <param name="locatorSerialNumber">The locator serial number</param>
        public KnownLocatorAdapter(string connectionString, string locatorSerialNumber) :
            base(connectionString)
        {
            GeneralUtilities.VerifyStringNotNullOrBlank(locatorSerialNumber, "locatorSerialNumber", LoggingLibrary.DataObject);
            mLocatorSerialNumber = locatorSerialNumber;
        }

        /// <summary>
        /// Gets the name of the command text.
        /// </summary>
        /// <value>The name of the command text.</value>
        protected override string CommandText
        {
            get { return "usp_GetKnownLocatorBySerial"; }
        }

        /// <summary>
        /// Gets the locator.
        /// </summary>
        /// <returns>The locator matching the serial number</returns>
        public KnownLocator GetLocator()
        {
            // Only the first row is mapped; any further rows for the same serial number are
            // ignored.
            KnownLocatorMapper mapper = new KnownLocatorMapper();
            DataRow[] rows = ResultsTable.Select();
            foreach (DataRow row in rows)
            {
                // Returning inside the loop stops after the first row.
                return mapper.Read(row);
            }
            // Reached only when the procedure returns no rows.
            throw new ItemNotFoundException("KnownLocator", "Unable to locate locator based on serial number");
        }

        /// <summary>
        /// Gets the parameters to send to the command execution
        /// </summary>
        /// <param name="command">The command being executed</param>
        /// <returns>Collection of data parameters</returns>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> parms = new Collection<IDataParameter>();
            IDataParameter parm = command.CreateParameter();
            parm.ParameterName = "LocatorSerial";
            parm.Value = mLocatorSerialNumber;
            parms.Add(parm);
            return parms;
        }
    }
}
