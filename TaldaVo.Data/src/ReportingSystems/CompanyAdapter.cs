using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.ReportingSystems
{
    /// <summary>
    /// A class for retrieving a list of companies from the database.
    /// </summary>
    public class CompanyAdapter : ObjectAdapterBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the CompanyAdapter class.
        /// </summary>
        /// <param name="connectionString">The connection string used to access the database.</param>
        public CompanyAdapter(string connectionString)
            : base(connectionString)
        { }

        #endregion


        #region AbstractCommandAdapter members
        /// <summary>
        /// Gets the command type to be executed in the database, in this case "usp_GetCompanies".
        /// </summary>
        protected override string CommandText
        {
            // GetCompanies maps the rows loaded by the last ExecuteCommand call; before that call
            // it returns an empty collection.
            get { return "usp_GetCompanies"; }
        }

        /// <summary>
        /// A method to get all companies.
        /// </summary>
        /// <returns>All companies stored in the database.</returns>
        internal ReadOnlyCollection<Company> GetCompanies()
        {
            // Create the collection.
            List<Company> companies = new List<Company>();

            // Map the data.
            CompanyMapper companyMapper = new CompanyMapper();
            // Select() with no filter returns every row in the table's current order.
            foreach (DataRow dataRow in ResultsTable.Select())
            {
                Company company = companyMapper.Read(dataRow);
                companies.Add(company);
            }

            // Return the collection.
            return new ReadOnlyCollection<Company> (companies);
        }

        #endregion
    }
}
