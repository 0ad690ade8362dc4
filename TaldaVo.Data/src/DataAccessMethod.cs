/*
 * Chooses how data is reached: directly, through a web service, or neither.
 */
namespace TaldaVo.Data
{



    public enum DataAccessMethod
    {
        None,

        Direct,

        WebService
    }
}
