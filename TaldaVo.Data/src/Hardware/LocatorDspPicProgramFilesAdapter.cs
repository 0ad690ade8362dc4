/*
 * Loads PIC program file versions for a DSP firmware version through the stored procedure named in
 * CommandText, passing the firmware version id given at construction as its single parameter.
 * AddPicCodeVersions then reads the inherited ResultsTable and attaches each row's PIC firmware to
 * a LocatorDspFirmwareVersion. Rows whose programmer name is not recognized are logged instead of
 * attached.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
  public class LocatorDspPicProgramFilesAdapter : ObjectAdapterBase
  {
    #region Instance Fields
    private readonly int m_dspCodeFirmwareVersionId;
    #endregion

    #region Public Constructors
    public LocatorDspPicProgramFilesAdapter(string connectionString, int dspCodeFirmwareVersionId)
      : base(connectionString)
    {
      m_dspCodeFirmwareVersionId = dspCodeFirmwareVersionId;
    }
    #endregion

    #region Protected Properties
    protected override string CommandText
    {
      get { return "usp_GetDspProgrammablePicVersions"; }
    }
    #endregion

    #region Protected Methods
    protected override Collection<IDataParameter> GetParameters(IDbCommand command)
    {
      const string dspCodeFirmwareVersionIdName = "DspCodeFirmwareVersionId";
      Collection<IDataParameter> parameters = new Collection<IDataParameter>();
      IDataParameter parameter = command.CreateParameter();
      parameter.ParameterName = dspCodeFirmwareVersionIdName;
      parameter.Value = m_dspCodeFirmwareVersionId;
      parameters.Add(parameter);
      return parameters;
    }

    /// <summary>
    /// Builds a DataTable filter string from the firmware item id, so only rows for that version
    /// are scanned. Each row's programmer name is parsed into PicProgrammerType, and its PIC
    /// firmware and version ids are added to the version under that type.
    /// </summary>
    public void AddPicCodeVersions(LocatorDspFirmwareVersion firmwareVersion)
    {
      const string picProgrammerNameName = "PicProgrammerName";
      const string picFirmwareIdName = "PicFirmwareId";
      const string picFirmwareVersionIdName = "PicFirmwareVersionId";
      DataTable results = ResultsTable;
      // The filter compares the FirmwareVersionId column with the item id; for example,
      // "FirmwareVersionId = 42" selects only the rows for version 42.
      DataRow[] rows = results.Select("FirmwareVersionId = " + firmwareVersion.ItemId);
      PicProgrammerType picProgrammerType;
      string picProgrammerTypeName;

      foreach(DataRow row in rows)
      {
        // Reset on each pass so the warning reports this row's name and not the previous row's.
        picProgrammerTypeName = GeneralUtilities.InvalidString;
        try
        {
          picProgrammerTypeName = DBNull.Value == row[picProgrammerNameName] ? GeneralUtilities.InvalidString : (string)row[picProgrammerNameName];
          picProgrammerType = (PicProgrammerType)Enum.Parse(typeof(PicProgrammerType), picProgrammerTypeName);
        }
        catch(Exception)
        {
          picProgrammerType = PicProgrammerType.Unknown;
        }
        // Unknown rows, including ones whose name parses to Unknown directly, are logged as
        // warnings and skipped, and processing continues with the next row.
        if(picProgrammerType == PicProgrammerType.Unknown)
        {
          string message = string.Format("Pic programmer type {0} is not recognized.", picProgrammerTypeName);
          CreateLogEntry(ErrorSeverity.Warning, "AddPicCodeVersions", message, message);
        }
        else
        {
          firmwareVersion.AddPicProgrammableFirmware(picProgrammerType, (int)row[picFirmwareIdName], (int)row[picFirmwareVersionIdName]);
        }
      }
    }
    #endregion
  }
}
