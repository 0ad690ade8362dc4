namespace TaldaVo.Data.ReportingSystems
{
   using System.Collections.ObjectModel;
   using System.Collections.Generic;
   using System.Data;

   using TaldaVo.Data.Base;

   /// <summary>
   /// The SpecificReportingSystemAdapter class is used to read reporting system data from the database.
   /// </summary>
   public class SpecificReportingSystemAdapter : ObjectAdapterBase
   {
      #region Private Fields

      /// <summary>
      /// Always non-empty after construction: a null or empty serial is replaced by the invalid MAC
      /// address marker, so the stored procedure always receives a value rather than null.
      /// </summary>
      readonly string mSystemSerialNumber;

      #endregion Private Fields

      #region Create

      /// <summary>
      /// Parameterized constructor
      /// </summary>
      /// <param name="connectionString">The connection string to use.</param>
      /// <param name="systemSerialNumber">The system serial number for which to retrieve information.</param>
      public SpecificReportingSystemAdapter(string connectionString, string systemSerialNumber) : base(connectionString)
      {
         // IsNullOrEmpty treats null and "" alike; whitespace-only serials pass through unchanged.
         if(!(string.IsNullOrEmpty(systemSerialNumber)))
         {
            mSystemSerialNumber = systemSerialNumber;
         }
         else
         {
            mSystemSerialNumber = Common.GeneralUtilities.InvalidMacAddress;
         }
      }

      #endregion Create

      #region Override Properties

      protected override string CommandText
      {
         get
         {
            return "usp_GetReportingSystem";
         }
      }

      #endregion Override Properties

      #region Internal

      /// <summary>
      /// The GetReportingSystems method retrieves information about computers from the database.
      /// </summary>
      /// <returns>A read-only collection of reporting systems.</returns>
      internal ReadOnlyCollection<ReportingSystem> GetReportingSystems()
      {
         List<ReportingSystem> systems = new List<ReportingSystem>();

         DataRow[] dataRows;

         // ResultsTable is filled by the base class using CommandText and GetParameters; Select()
         // with no filter returns every row, so zero rows yields an empty collection, not null.
         dataRows = this.ResultsTable.Select();

         ReportingSystemMapper mapper = new ReportingSystemMapper();

         ReportingSystem system;

         foreach(DataRow dataRow in dataRows)
         {
            system = mapper.Read(dataRow);

            systems.Add(system);
         }

         return new ReadOnlyCollection<ReportingSystem>(systems);
      }

      #endregion Internal

      #region Private

      /// <summary>
      /// The GetParameters method is used to populate the parameters that will be used when retrieving data from the database.
      /// </summary>
      /// <param name="command">The command for which to add the parameters.</param>
      /// <remarks>Derived classes MUST override this method if they have any parameters to send to the
      /// database proc / stored procedure.</remarks>
      protected override Collection<IDataParameter> GetParameters(IDbCommand command)
      {
         // Create the parameters collection
         Collection<IDataParameter> parameters = new Collection<IDataParameter>();

         // set the serial
         IDataParameter parameter = command.CreateParameter();

         // This name must match the stored procedure's parameter name exactly, or the call fails
         // or the filter is ignored.
         parameter.ParameterName = "SystemSerial";
         parameter.Value = mSystemSerialNumber;

         parameters.Add(parameter);

         return parameters;
      }

      #endregion Private
   }
}
