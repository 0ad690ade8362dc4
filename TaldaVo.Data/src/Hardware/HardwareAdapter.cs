namespace TaldaVo.Data.Hardware
{
   using System.Data;
   using System.Collections.ObjectModel;
   using System.Collections.Generic;

   using TaldaVo.Data.Base;

   /// <summary>
   /// This class is used to retrieve Hardware items from the database.
   /// </summary>
   public class HardwareAdapter : ObjectAdapterBase
   {
      #region Create

      /// <summary>
      /// Parameterized constructor.
      /// </summary>
      /// <param name="connectionString">The connection string to use.</param>
      public HardwareAdapter(string connectionString) : base(connectionString)
      {
      }

      #endregion Create

      #region Override Properties

      /// <summary>
      /// The command text to send to the SQL server.
      /// </summary>
      protected override string CommandText
      {
         get
         {
            return "usp_GetHardware";
         }
      }

      #endregion Override Properties

      #region Internal

      /// <summary>
      /// The GetHardware method retrieves all of the hardware from the database.
      /// </summary>
      /// <returns>A read only collection of hardware items.</returns>
      internal ReadOnlyCollection<Hardware> GetHardware()
      {
         List<Hardware> hardwareCollection = new List<Hardware>();

         DataRow[] dataRows;

         // The unfiltered overload maps every row; each row carries both hardware and hardware
         // type columns.
         dataRows = this.ResultsTable.Select();
   
         HardwareMapper hardwareMapper = new HardwareMapper();

         HardwareTypeMapper hardwareTypeMapper = new HardwareTypeMapper();

         Hardware hardware;

         HardwareType hardwareType;
         
         foreach(DataRow dataRow in dataRows)
         {
            hardware = hardwareMapper.Read(dataRow);

            hardwareType = hardwareTypeMapper.Read(dataRow);

            // The type is read from the same row and attached, so the result set must include
            // HardwareType columns alongside hardware columns.
            hardware.SetHardwareType(hardwareType);

            hardwareCollection.Add(hardware);
         }

         return new ReadOnlyCollection<Hardware>(hardwareCollection);
      }

      /// <summary>
      /// The GetHardware method retrieves all of the hardware from the database for a query based on the given Ids.
      /// </summary>
      /// <param name="hardwareIds">The array of hardware Ids on which to query.</param>
      /// <returns>A read only collection of hardware items whose Ids are found in the given array.</returns>
      internal ReadOnlyCollection<Hardware> GetHardware(IList<int> hardwareIds)
      {
         List<Hardware> hardwareCollection = new List<Hardware>();

         HardwareMapper hardwareMapper = new HardwareMapper();

         HardwareTypeMapper hardwareTypeMapper = new HardwareTypeMapper();

         DataRow[] dataRows;

         Hardware hardware;

         HardwareType hardwareType;

         // Output follows the order of hardwareIds; repeated ids produce repeated items and
         // unknown ids contribute nothing.
         foreach(int hardwareId in hardwareIds)
         {
            // Filtering is done in memory on the already loaded table, so all hardware is fetched
            // once regardless of the ids given.
            dataRows = this.ResultsTable.Select("HardwareId = " + hardwareId);

            foreach(DataRow dataRow in dataRows)
            {
               hardware = hardwareMapper.Read(dataRow);

               hardwareType = hardwareTypeMapper.Read(dataRow);

               hardware.SetHardwareType(hardwareType);

               hardwareCollection.Add(hardware);
            }
         }

         return new ReadOnlyCollection<Hardware>(hardwareCollection);
      }

      /// <summary>
      /// The GetHardware method retrieves all of the hardware from the database for a query based on the given hardware type.
      /// </summary>
      /// <param name="hardwareTypes">The array of hardware types on which to query.</param>
      /// <returns>A read only collection of hardware items matching the array criteria.</returns>
      internal ReadOnlyCollection<Hardware> GetHardware(IList<HardwareType> hardwareTypes)
      {
         List<Hardware> hardwareCollection = new List<Hardware>();

         HardwareMapper hardwareMapper = new HardwareMapper();

         DataRow[] dataRows;

         HardwareTypeMapper hardwareTypeMapper = new HardwareTypeMapper();

         Hardware hardware;

         HardwareType hardwareType;

         foreach(HardwareType targetType in hardwareTypes)
         {
            // A null entry in hardwareTypes throws when ItemId is read; matching is by type id
            // only.
            dataRows = this.ResultsTable.Select("HardwareTypeId = " + targetType.ItemId);

            foreach(DataRow dataRow in dataRows)
            {
               hardware = hardwareMapper.Read(dataRow);

               hardwareType = hardwareTypeMapper.Read(dataRow);

               hardware.SetHardwareType(hardwareType);

               hardwareCollection.Add(hardware);
            }
         }

         return new ReadOnlyCollection<Hardware>(hardwareCollection);
      }

      #endregion Internal
   }
}
