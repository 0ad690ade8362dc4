/*
 * How a measurement is taken: single or averaged; Unknown is default.
 */
namespace TaldaVo.Data
{



    public enum MeasurementAcquisitionMethod
    {
        Unknown,

        Single,

        Averaged
    }
}
