namespace TaldaVo.Data.Hardware
{
   using System.Collections.ObjectModel;
   using System.Data;

   using TaldaVo.Data.Base;

   /// <summary>
   /// The KnownHardwareWriter class writes KnownHardwareItems to the database for a given connection.
   /// </summary>
   public class KnownHardwareWriter : ObjectWriterBase<KnownHardware>
   {
      #region Create

      /// <summary>
      /// Parameterized constructor.
      /// </summary>
      /// <param name="connectionString">The connection string for the database.</param>
      public KnownHardwareWriter(string connectionString) : base(connectionString)
      {
      }

      #endregion Create

      #region Override Properties

      protected override string CommandText
      {
         get
         {
            return "usp_CreateKnownHardware";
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
      protected override Collection<IDataParameter> GetParameters(IDbCommand command, KnownHardware item)
      {
         Collection<IDataParameter> parameters = new Collection<IDataParameter>();

         IDataParameter parameter = command.CreateParameter();

         parameter.ParameterName = "HardwareVersionId";
         // The stored procedure names this HardwareVersionId although the value comes from
         // DeviceVersionId; the parameter names must match the procedure, not the property.
         parameter.Value = item.DeviceVersionId;

         parameters.Add(parameter);

         parameter = command.CreateParameter();

         parameter.ParameterName = "SerialNumber";
         parameter.Value = item.SerialNumber;

         parameters.Add(parameter);

         return parameters;
      }

      #endregion Override Methods
   }
}
