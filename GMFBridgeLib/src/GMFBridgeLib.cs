/*
 * Two enums with identical members 0 to 2, and AddStream takes eFormatType.
 */
namespace GMFBridgeLib {
    public enum eFormatType {

        eUncompressed = 0,

        eMuxInputs = 1,

        eAny = 2,
    }

    public enum __MIDL___MIDL_itf_GMFBridge_0000_0000_0001 {

        eUncompressed = 0,

        eMuxInputs = 1,

        eAny = 2,
    }
}
