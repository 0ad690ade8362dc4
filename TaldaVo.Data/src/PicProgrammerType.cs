/*
 * PIC programmer kinds; Unknown is value zero and so default.
 */
namespace TaldaVo.Data
{



    public enum PicProgrammerType
    {
        Unknown,

        ICD
    }
}
