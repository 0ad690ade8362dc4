namespace TaldaVo.Data.Hardware
{
   using System;
   using System.Collections.ObjectModel;
   using System.Data;

   using TaldaVo.Data.Base;
   using TaldaVo.Common;

   /// <summary>
   /// This class is used to retrieve information from the database related to the LocatorPicProgrammer and LocatorPicFirmware classes.
   /// </summary>
   public class LocatorPicProgrammerFirmwareAdapter : ObjectAdapterBase
   {
      #region Private Fields

      /// <summary>
      /// Sent unchecked to the procedure; an id with no matching programmer gives zero rows and so
      /// Unknown.
      /// </summary>
      readonly int m_picCodeFirmwareId;

      #endregion Private Fields

      #region Create

      /// <summary>
      /// LocatorPicProgrammerFirmwareAdapter constructor
      /// </summary>
      /// <param name="connectionString">The connection string to use.</param>
      /// <param name="picCodeFirmwareId">The PIC code firmware id.</param>
      public LocatorPicProgrammerFirmwareAdapter(string connectionString, int picCodeFirmwareId)
         : base(connectionString)
      {
         m_picCodeFirmwareId = picCodeFirmwareId;
      }

      #endregion Create

      #region Override Properties

      protected override string CommandText
      {
         get
         {
            return "usp_GetPicCodeProgrammers";
         }
      }

      #endregion Override Properties

      #region Private Methods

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

         // set the name
         IDataParameter parameter = command.CreateParameter();

         parameter.ParameterName = "PicCodeFirmwareId";
         parameter.Value = m_picCodeFirmwareId;

         parameters.Add(parameter);

         return parameters;
      }

      #endregion Private Methods

      #region Internal Methods

      /// <summary>
      /// The GetProgrammerType method retrieves the PIC programmer type that a specific firmware Id needs for programming / reading.
      /// </summary>
      /// <returns>The programmer type.</returns>
      public PicProgrammerType GetProgrammerType()
      {
         DataTable dataTable = this.ResultsTable;

         DataRow[] dataRows;

         dataRows = dataTable.Select();

         PicProgrammerType programmerType;

         programmerType = PicProgrammerType.Unknown;

         // Exactly one row is required; zero or several rows leave the result as Unknown with no
         // log entry.
         if(dataRows.Length == 1)
         {
            DataRow dataRow = dataRows[0];

            string programmerName;
                        
            // A NULL name becomes the invalid-string marker, which then normally fails Enum.Parse
            // and is logged.
            programmerName = (System.DBNull.Value == dataRow["PicProgrammerName"])
                             ? GeneralUtilities.InvalidString : (String)dataRow["PicProgrammerName"];

            try
            {
               // Enum.Parse is case-sensitive and also accepts numeric strings, so the database
               // name must match a member name exactly.
               programmerType = (PicProgrammerType)Enum.Parse(typeof(PicProgrammerType), programmerName);
            }
            catch
            {
               string message = string.Format("The pic programmer type {0} is not recognized.", programmerName);

               this.CreateLogEntry(ErrorSeverity.Warning, "GetProgrammerType", message, message);

               programmerType = PicProgrammerType.Unknown;
            }
         }

         return programmerType;
      }

      #endregion Internal Methods
   }
}
