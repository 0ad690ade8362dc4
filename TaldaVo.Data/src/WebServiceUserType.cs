/*
 * Web service account kinds; Unknown is last, so value zero is Application.
 */
namespace TaldaVo.Data
{



    public enum WebServiceUserType
    {
        Application,

        Individual,

        Administrator,

        Library,

        Unknown
    }
}
