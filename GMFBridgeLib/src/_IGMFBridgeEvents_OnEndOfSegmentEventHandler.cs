/*
 * Parameterless callback for OnEndOfSegment, hidden from COM by ComVisible(false).
 */
namespace GMFBridgeLib {
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _IGMFBridgeEvents_OnEndOfSegmentEventHandler();
}
