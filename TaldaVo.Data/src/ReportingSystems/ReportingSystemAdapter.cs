namespace TaldaVo.Data.ReportingSystems
{
   using System.Collections.ObjectModel;
   using System.Collections.Generic;
   using System.Data;

   using TaldaVo.Data.Base;

   /// <summary>
   /// The ReportingSystemAdapter class is used to read reporting system data from the database.
   /// </summary>
   public class ReportingSystemAdapter : ObjectAdapterBase
   {
      #region Create

      /// <summary>
      /// Parameterized constructor
      /// </summary>
      /// <param name="connectionString">The connection string to use.</param>
      public ReportingSystemAdapter(string connectionString) : base(connectionString)
      {
      }

      #endregion Create

      #region Override Properties

      protected override string CommandText
      {
         get
         {
            // Unlike usp_GetReportingSystem, this procedure takes no parameters, so the base
            // class's default parameter set is used.
            return "usp_GetReportingSystems";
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

         ReportingSystemMapper mapper;

         DataRow[] dataRows;

         // Each row is mapped independently; a row the mapper cannot read throws and aborts the
         // whole call.
         dataRows = this.ResultsTable.Select();

         mapper = new ReportingSystemMapper();

         ReportingSystem system;

         foreach(DataRow dataRow in dataRows)
         {
            system = mapper.Read(dataRow);

            systems.Add(system);
         }

         return new ReadOnlyCollection<ReportingSystem>(systems);
      }

      /// <summary>
      /// This method retrieves reporting systems with the given location Id's
      /// </summary>
      /// <param name="locationIds">The array of location Id's to retrieve reporting systems from.</param>
      /// <returns>A read only collection of reporting systems whose Id's are in the given array.</returns>
      internal ReadOnlyCollection<ReportingSystem> GetReportingSystems(IList<int> locationIds)
      {
         // Results are grouped in the order of locationIds, not in table order; a location id
         // listed twice adds its systems twice.
         List<ReportingSystem> systems = new List<ReportingSystem>();

         ReportingSystemMapper mapper = new ReportingSystemMapper();

         DataRow[] dataRows;

         ReportingSystem system;

         foreach(int locationId in locationIds)
         {
            // The filter is built by concatenating an int, so it is always a plain number
            // expression; it requires a LocationId column in the result set.
            dataRows = this.ResultsTable.Select("LocationId = " + locationId);

            foreach(DataRow dataRow in dataRows)
            {
               system = mapper.Read(dataRow);

               systems.Add(system);
            }
         }

         return new ReadOnlyCollection<ReportingSystem>(systems);
      }

      #endregion Internal
   }
}
