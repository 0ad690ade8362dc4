/*
 * Managed event view of _IGMFBridgeEvents, which routes OnEndOfSegment subscriptions to the named
 * provider class.
 */
namespace GMFBridgeLib {


    /// <summary>Event interface</summary>
    [System.Runtime.InteropServices.ComEventInterface(typeof(_IGMFBridgeEvents), typeof(_IGMFBridgeEvents_EventProvider))]
    public interface _IGMFBridgeEvents_Event {

        event _IGMFBridgeEvents_OnEndOfSegmentEventHandler OnEndOfSegment;
    }
}
