/*
 * Turns rows of a self-calibration merit query into SelfCalMeritData objects, either one row at a
 * time through Read or a whole array at once through ReadAll.
 */
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{
  public class SelfCalMeritDataMapper
  {
    public SelfCalMeritData Read(DataRow row)
    {
      // Only DataException is rewrapped as a mapping exception; a missing column or a DBNull cast
      // to int or double escapes with its own exception type.
      try
      {
        int frequencyId = (int)row["FrequencyId"];
        int frequency = (int)row["Frequency"];
        double meritTarget0 = (double)row["MeritTarget0"];
        double meritTarget1 = (double)row["MeritTarget1"];
        return new SelfCalMeritData(frequencyId, frequency, meritTarget0, meritTarget1);
      }
      catch(DataException exception)
      {
        throw DataUtilities.CreateMappingException("SelfCalMeritData", "SelfCalMeritDataMapper", exception);
      }
    }

    public ReadOnlyCollection<SelfCalMeritData> ReadAll( DataRow[] rows )
    {
      Collection<SelfCalMeritData> items = new Collection<SelfCalMeritData>();
      // A row that fails to map stops the loop, so no partial collection is returned.
      foreach(DataRow row in rows)
      {
        items.Add(Read(row));
      }
      return new ReadOnlyCollection<SelfCalMeritData>(items);
    }

  }
}
