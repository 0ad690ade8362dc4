namespace GMFBridgeLib {

	using System.Runtime.InteropServices;

	/// <summary>
	/// The event accessors and the release of the connection point, which the generated provider names in IL form.
	/// </summary>
	internal sealed partial class _IGMFBridgeEvents_EventProvider {

		event _IGMFBridgeEvents_OnEndOfSegmentEventHandler _IGMFBridgeEvents_Event.OnEndOfSegment {
			add { this.add_OnEndOfSegment(value); }
			remove { this.remove_OnEndOfSegment(value); }
		}

		~_IGMFBridgeEvents_EventProvider() {
			this.Release();
		}

		private void Release() {
			lock (this) {
				try {
					if (this.m_ConnectionPoint == null) {
						return;
					}
					foreach (_IGMFBridgeEvents_SinkHelper sink in this.m_aEventSinkHelpers) {
						this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
					}
					Marshal.ReleaseComObject(this.m_ConnectionPoint);
					this.m_ConnectionPoint = null;
					this.m_aEventSinkHelpers = null;
				}
				catch (System.Exception) {
				}
			}
		}
	}
}
