namespace GMFBridgeLib {


    /// <summary>Event interface</summary>
    public interface _IGMFBridgeEvents_Event {

        /// <summary>
        /// Raised once per finished segment through the sink helper's delegate.
        /// </summary>
        event _IGMFBridgeEvents_OnEndOfSegmentEventHandler OnEndOfSegment;
    }
}
