/*
 * Exposes a COM-creatable bridge controller to managed code. Every method is extern with
 * InternalCall, so none has a managed body and the runtime forwards each call to the COM object
 * behind the class Guid. Graphs, filters and results cross the boundary as untyped IUnknown
 * references, so the compiler cannot check which object goes where. ComSourceInterfaces names
 * _IGMFBridgeEvents as the outgoing interface that delivers OnEndOfSegment back to managed
 * subscribers.
 */
namespace GMFBridgeLib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    // This class supports the GMFBridgeLib.GMFBridgeController coclass.
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport()]
    [ComSourceInterfaces("GMFBridgeLib._IGMFBridgeEvents\0\0")]
    [Guid("08E3287F-3A5C-47E9-8179-A9E9221A5CDE")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class GMFBridgeControllerClass : IGMFBridgeController2, GMFBridgeController, _IGMFBridgeEvents_Event {
        
        /// <summary>
        /// The arguments cross as plain 32-bit ints, and AllowedTypes carries an eFormatType value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void AddStream([In()] int bVideo, [In()] 
                                             [ComAliasName("GMFBridgeLib.eFormatType")] 
                                             eFormatType AllowedTypes, [In()] int bDiscardUnconnected);
        
        /// <summary>
        /// The result is typed only as object, so callers must cast it to the COM interface they
        /// expect.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public virtual extern object InsertSinkFilter([In()] 
                                                      [MarshalAs(UnmanagedType.IUnknown)] object pGraph);
        
        /// <summary>
        /// Both arguments are typed object, so passing them in the wrong order is not caught at
        /// compile time.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public virtual extern object InsertSourceFilter([In()] 
                                                        [MarshalAs(UnmanagedType.IUnknown)] object pUnkSourceGraphSinkFilter, 
                                                        [In()] 
                                                        [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraph);
        
        /// <summary>
        /// strFile is marshalled as a BSTR, while pGraph and the result are IUnknown references.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public virtual extern object CreateSourceGraph([In()] 
                                                       [MarshalAs(UnmanagedType.BStr)] string strFile, 
                                                       [In()] 
                                                       [MarshalAs(UnmanagedType.IUnknown)] object pGraph);
        
        /// <summary>
        /// The arguments and the result are all IUnknown references with no managed type checking.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public virtual extern object CreateRenderGraph([In()] 
                                                       [MarshalAs(UnmanagedType.IUnknown)] object pSourceGraphSinkFilter, 
                                                       [In()] 
                                                       [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraph);
        
        /// <summary>
        /// Neither filter argument is typed, so the order of the two is enforced only by the COM
        /// side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void BridgeGraphs([In()] [MarshalAs(UnmanagedType.IUnknown)] object pSourceGraphSinkFilter, 
                                                [In()] [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraphSourceFilter);
        
        /// <summary>
        /// The window handle goes across as a 32-bit int under the LONG_PTR alias, together with
        /// the message number.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern void SetNotify([In()] 
                                             [ComAliasName("GMFBridgeLib.LONG_PTR")] int hwnd, [In()] int msg);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void SetBufferMinimum([In()] int nMillisecs);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern double GetSegmentTime();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern void NoMoreSegments();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern double GetSegmentOffset();
        
        /// <summary>
        /// Takes the same two untyped arguments as BridgeGraphs, plus an int flag, dispatched under
        /// DispId 12.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern void BridgeAtDiscont([In()] [MarshalAs(UnmanagedType.IUnknown)] object pSourceGraphSinkFilter, 
                                                   [In()] [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraphSourceFilter, 
                                                   [In()] int bIsDiscontinuity);

        /// <summary>
        /// Subscriptions go through _IGMFBridgeEvents_Event, whose ComEventInterface attribute
        /// names the provider class that implements add and remove.
        /// </summary>
        public virtual extern event _IGMFBridgeEvents_OnEndOfSegmentEventHandler OnEndOfSegment;
    }
}
