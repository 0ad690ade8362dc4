/*
 * Kinds of firmware file; Unknown is value zero, so unset fields default to it.
 */
namespace TaldaVo.Data
{



    public enum FirmwareFileType
    {
        Unknown,

        LocatorPicProgrammerCode,

        LocatorDspCode,

        LocatorDspBootloaderCode,

        LocatorPicUsbCompatibleCode,

        CS1000Package,

        LT1000Package
    }
}
