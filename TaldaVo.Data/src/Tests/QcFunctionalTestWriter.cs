/*
 * Turns one QcFunctionalTest into the named parameters for the usp_CreateQcFunctionalTest stored
 * procedure, through two overrides of ObjectWriterBase: CommandText gives the procedure name and
 * GetParameters builds the values. The writer holds no state of its own beyond the connection
 * string passed to its base.
 */
namespace TaldaVo.Data.Tests
{
   using System.Collections.ObjectModel;
   using System.Data;

   using TaldaVo.Data.Base;

   /// <summary>
   /// The QcFunctionalTestWriter class writes QC functional test items to the database for a given connection.
   /// </summary>
   public class QcFunctionalTestWriter : ObjectWriterBase<QcFunctionalTest>
   {
      #region Create

      /// <summary>
      /// Parameterized constructor.
      /// </summary>
      /// <param name="connectionString">The connection string for the database.</param>
      public QcFunctionalTestWriter(string connectionString)
         : base(connectionString)
      {
      }

      #endregion Create

      #region Override Properties

      protected override string CommandText
      {
         get
         {
            return "usp_CreateQcFunctionalTest";
         }
      }

      #endregion Override Properties

      #region Override Methods

      /// <summary>
      /// Each parameter comes from the given command's CreateParameter, so it matches that
      /// command's provider type. The parameters are added in a fixed order: the suite id, then the
      /// measured values, then the three failure flags.
      /// </summary>
      protected override Collection<IDataParameter> GetParameters(IDbCommand command, QcFunctionalTest item)
      {
         Collection<IDataParameter> parameters = new Collection<IDataParameter>();

         IDataParameter parameter = command.CreateParameter();

         parameter.ParameterName = "QcFunctionalTestSuiteId";
         parameter.Value = item.QcFunctionalTestSuiteId;

         parameters.Add(parameter);

         // Each value gets a new parameter object, because reusing the previous one would
         // overwrite an entry already added to the collection.
         parameter = command.CreateParameter();

         parameter.ParameterName = "DepthMin";
         parameter.Value = item.DepthMin;

         parameters.Add(parameter);

         parameter = command.CreateParameter();

         parameter.ParameterName = "DepthMax";
         parameter.Value = item.DepthMax;

         parameters.Add(parameter);

         parameter = command.CreateParameter();

         // The names sent are the abbreviated strings, such as RotationalVar, and not the property
         // names.
         parameter.ParameterName = "RotationalVar";
         parameter.Value = item.RotationalVariance;

         parameters.Add(parameter);

         parameter = command.CreateParameter();

         parameter.ParameterName = "SignalStrength";
         parameter.Value = item.SignalStrength;

         parameters.Add(parameter);

         parameter = command.CreateParameter();

         parameter.ParameterName = "Frequency";
         parameter.Value = item.Frequency;

         parameters.Add(parameter);

         parameter = command.CreateParameter();

         parameter.ParameterName = "DepthCheckFailed";
         // The failure flags are sent as the integers 1 or 0 rather than booleans, so a true
         // DepthCheckFailed becomes 1.
         parameter.Value = (item.DepthCheckFailed ? 1:0);

         parameters.Add(parameter);

         parameter = command.CreateParameter();

         parameter.ParameterName = "RotVarCheckFailed";
         parameter.Value = (item.RotationalVarianceCheckFailed ? 1 : 0);

         parameters.Add(parameter);

         parameter = command.CreateParameter();

         parameter.ParameterName = "SigStrCheckFailed";
         parameter.Value = (item.SignalStrengthCheckFailed ? 1 : 0);

         parameters.Add(parameter);

         // A new collection of nine parameters is built and returned on every call.
         return parameters;
      }

      #endregion Override Methods
   }
}
