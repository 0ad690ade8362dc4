namespace TaldaVo.Data.Hardware
{
   using System.Collections.ObjectModel;
   using System.Data;

   using TaldaVo.Data.Base;
   using System.Data.SqlClient;

   /// <summary>
   /// The HardwareWriter class writes Hardware objects to the database for a given connection.
   /// </summary>
   public class HardwareWriter : ObjectWriterBase<Hardware>
   {
      #region Create

      /// <summary>
      /// Parameterized constructor.
      /// </summary>
      /// <param name="connectionString">The connection string for the database.</param>
      public HardwareWriter(string connectionString) : base(connectionString)
      {
      }

      #endregion Create

      #region Override Properties

      protected override string CommandText
      {
         get
         {
            return "usp_CreateHardware";
         }
      }

      #endregion Override Properties

      #region Override Methods

      /// <summary>
      /// The GetParameters method is implemented in derived classes to validate the state of an item in memory and add all required paramters
      /// to send to the stored procedure for inserting the data into the database represented by the connection.
      /// </summary>
      /// <param name="command">The command to use to create the parameters.</param>
      /// <param name="item">The object with values to insert into the database.</param>
      /// <returns>A collection of parameter values.</returns>
      protected override Collection<IDataParameter> GetParameters(IDbCommand command, Hardware item)
      {
         Collection<IDataParameter> parameters = new Collection<IDataParameter>();

         IDataParameter parameter = command.CreateParameter();

         parameter.ParameterName = "HardwareTypeId";
         // Parameter order follows the list, but names must match usp_CreateHardware; Name and
         // Description are sent as stored, without length checks here.
         parameter.Value = item.HardwareTypeId;

         parameters.Add(parameter);

         parameter = command.CreateParameter();

         parameter.ParameterName = "Name";
         parameter.Value = item.Name;

         parameters.Add(parameter);

         parameter = command.CreateParameter();

         parameter.ParameterName = "Description";
         parameter.Value = item.Description;

         parameters.Add(parameter);

         return parameters;
      }

      #endregion Override Methods
   }
}
