/*
 * Connects .NET handlers to a COM object's end-of-segment events through its connection point.
 * Each added handler gets its own sink helper, which is advised on the connection point, and the
 * returned cookie is kept so that removal can unadvise that helper. The connection point is looked
 * up lazily on the first add and released when the last tracked helper is removed, so a later add
 * looks it up again. Adds and removes both lock on the instance.
 */
namespace GMFBridgeLib {
	
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	
	
	internal sealed partial class _IGMFBridgeEvents_EventProvider : _IGMFBridgeEvents_Event, System.IDisposable {
		
		private IConnectionPointContainer m_ConnectionPointContainer;
		
		private System.Collections.ArrayList m_aEventSinkHelpers;
		
		private IConnectionPoint m_ConnectionPoint;
		
		private void Init() {
			IConnectionPoint pCP = null;
			System.Guid tmp = new System.Guid(new byte[] { 214, 212, 50, 7, 245, 150, 246, 70, 182, 135, 29, 183, 205, 54, 212, 19 });
			this.m_ConnectionPointContainer.FindConnectionPoint(ref tmp, out pCP);
			this.m_ConnectionPoint = pCP;
			this.m_aEventSinkHelpers = new System.Collections.ArrayList();
		}
		
		public void add_OnEndOfSegment(_IGMFBridgeEvents_OnEndOfSegmentEventHandler _IGMFBridgeEvents_OnEndOfSegmentEvent) {
			_IGMFBridgeEvents_SinkHelper _IGMFBridgeEvents_SinkHelper;
			bool lockTaken = false;
			try {
				System.Threading.Monitor.Enter(this, ref lockTaken);
				// The connection point is null on the first add and again after the last removal
				// reset it, so Init runs in both cases.
				if ((this.m_ConnectionPoint == null)) {
					this.Init();
				}
				_IGMFBridgeEvents_SinkHelper = new _IGMFBridgeEvents_SinkHelper();
				int cookie;
				this.m_ConnectionPoint.Advise(_IGMFBridgeEvents_SinkHelper, out cookie);
				// The cookie is the only handle remove_OnEndOfSegment has for unadvising this
				// helper.
				_IGMFBridgeEvents_SinkHelper.m_dwCookie = cookie;
				_IGMFBridgeEvents_SinkHelper.m_OnEndOfSegmentDelegate = _IGMFBridgeEvents_OnEndOfSegmentEvent;
				this.m_aEventSinkHelpers.Add(_IGMFBridgeEvents_SinkHelper);
			}
			finally {
				if (lockTaken) {
					System.Threading.Monitor.Exit(this);
				}
			}
		}
		
		public void remove_OnEndOfSegment(_IGMFBridgeEvents_OnEndOfSegmentEventHandler _IGMFBridgeEvents_OnEndOfSegmentEvent) {
			bool lockTaken = false;
			try {
				System.Threading.Monitor.Enter(this, ref lockTaken);
				if ((this.m_aEventSinkHelpers != null)) {
					int cnt = this.m_aEventSinkHelpers.Count;
					int index = 0;
					if ((0 < cnt)) {
						do {
							_IGMFBridgeEvents_SinkHelper _IGMFBridgeEvents_SinkHelper = ((_IGMFBridgeEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
							// Only the first helper whose delegate equals the given handler is
							// removed, and an unmatched handler leaves everything unchanged.
							if ((((_IGMFBridgeEvents_SinkHelper.m_OnEndOfSegmentDelegate != null) 
										&& _IGMFBridgeEvents_SinkHelper.m_OnEndOfSegmentDelegate.Equals(_IGMFBridgeEvents_OnEndOfSegmentEvent)) 
										== true)) {
								this.m_aEventSinkHelpers.RemoveAt(index);
								this.m_ConnectionPoint.Unadvise(_IGMFBridgeEvents_SinkHelper.m_dwCookie);
								// cnt is the count before RemoveAt, so 1 means the list is now
								// empty.
								if ((cnt == 1)) {
									System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
							index = (index + 1);
						}
						while ((index < cnt));
					}
				}
			}
			finally {
				if (lockTaken) {
					System.Threading.Monitor.Exit(this);
				}
			}
		}
		/// <summary>
		/// The cast throws if container lacks IConnectionPointContainer, and no lookup happens
		/// until the first add.
		/// </summary>
		public _IGMFBridgeEvents_EventProvider(object container) {
			this.m_ConnectionPointContainer = ((IConnectionPointContainer)(container));
		}
		
		public void Dispose() {
			this.Release();
			System.GC.SuppressFinalize(this);
		}
	}
}
