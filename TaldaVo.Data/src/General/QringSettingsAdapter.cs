/*
 * Fetches Qring settings through a stored procedure and returns them indexed by frequency. The
 * procedure is filtered by reporting system, hardware version, test type and antenna switch
 * position. The four constructor values are kept in read-only fields and turned into command
 * parameters by GetParameters, while CommandText names the procedure; both override
 * ObjectAdapterBase. GetQringSettings reads the inherited ResultsTable, maps every row with
 * QringSettingsMapper and builds the dictionary.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.General
{
  public class QringSettingsAdapter : ObjectAdapterBase
  {
    #region Instance Fields
    private readonly int mAntennaSwitchPosition;
    private readonly int mHardwareVersionId;
    private readonly int mReportingSystemId;
    private readonly int mTestTypeId;
    #endregion

    #region Public Constructors
    public QringSettingsAdapter(string connectionString,
      int reportingSystemId, int hardwareVersionId,
      int testTypeId, int antennaSwitchPosition)
      : base(connectionString)
    {
      mReportingSystemId = reportingSystemId;
      mHardwareVersionId = hardwareVersionId;
      mTestTypeId = testTypeId;
      mAntennaSwitchPosition = antennaSwitchPosition;
    }
    #endregion

    #region Public Properties
    #endregion

    #region Protected Properties
    protected override string CommandText
    {
      get
      {
        return "usp_GetQringSettings";
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Throws ItemNotFoundException when the table has no rows, so callers never get an empty
    /// dictionary.
    /// </summary>
    public Dictionary<int, QringSettings> GetQringSettings()
    {
      QringSettingsMapper qringSettingsMapper = new QringSettingsMapper();
      DataRow[] rows = ResultsTable.Select();

      if(rows.Length == 0)
      {
        throw new ItemNotFoundException("GetQringSettings", "Unable to locate qring settings matching parameters");
      }

      ReadOnlyCollection<QringSettings> qringSettings = qringSettingsMapper.ReadAll(rows);
      Dictionary<int, QringSettings> mappedSettings = new Dictionary<int, QringSettings>();
      foreach(QringSettings setting in qringSettings)
      {
        // Dictionary.Add throws ArgumentException on a duplicate key, so two rows with the same
        // frequency, say both at 8000, fail the whole call rather than one replacing the other.
        mappedSettings.Add(setting.Frequency, setting);
      }
      return mappedSettings;
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Builds one parameter per field in a fixed order, each created from the given command so it
    /// suits that command's provider; the parameter names are what the procedure receives.
    /// </summary>
    protected override Collection<IDataParameter> GetParameters(IDbCommand command)
    {
      const string reportingSystemIdName = "ReportingSystemId";
      const string hardwareVersionIdName = "HardwareVersionId";
      const string testTypeIdName = "TestTypeId";
      const string antennaSwitchPositionName = "AntennaSwitchPosition";
      Collection<IDataParameter> parameters = new Collection<IDataParameter>();
      IDataParameter parameter = command.CreateParameter();
      parameter.ParameterName = reportingSystemIdName;
      parameter.Value = mReportingSystemId;
      parameters.Add(parameter);

      parameter = command.CreateParameter();
      parameter.ParameterName = hardwareVersionIdName;
      parameter.Value = mHardwareVersionId;
      parameters.Add(parameter);

      parameter = command.CreateParameter();
      parameter.ParameterName = testTypeIdName;
      parameter.Value = mTestTypeId;
      parameters.Add(parameter);

      parameter = command.CreateParameter();
      parameter.ParameterName = antennaSwitchPositionName;
      parameter.Value = mAntennaSwitchPosition;
      parameters.Add(parameter);
      return parameters;
    }
    #endregion
  }
}
