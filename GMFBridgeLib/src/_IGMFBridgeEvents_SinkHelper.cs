/*
 * Implements the callback interface by forwarding OnEndOfSegment to a single stored delegate.
 * m_dwCookie starts at 0 and is not changed inside this class.
 */
namespace GMFBridgeLib {
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IGMFBridgeEvents_SinkHelper : _IGMFBridgeEvents {
        public _IGMFBridgeEvents_OnEndOfSegmentEventHandler m_OnEndOfSegmentDelegate;

        public int m_dwCookie;

        public void OnEndOfSegment() {
            // If no delegate has been set, the callback returns without doing anything.
            if ((this.m_OnEndOfSegmentDelegate != null)) {
                this.m_OnEndOfSegmentDelegate();
            }
        }

        /// <summary>
        /// Internal, so only this assembly can create sink instances.
        /// </summary>
        internal _IGMFBridgeEvents_SinkHelper() {
            this.m_dwCookie = 0;
            this.m_OnEndOfSegmentDelegate = null;
        }
    }
}
