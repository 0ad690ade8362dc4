/*
 * Declares COM interop views of a native bridge controller whose methods take and return graph and
 * filter objects as raw IUnknown references. IGMFBridgeController holds the eleven base members,
 * IGMFBridgeController2 repeats them and adds BridgeAtDiscont, and GMFBridgeController joins that
 * interface with the event interface so one reference reaches both methods and OnEndOfSegment. No
 * member sets PreserveSig, so a failing HRESULT from the native side is raised as an exception
 * rather than returned.
 */
namespace GMFBridgeLib {
    using System;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Dual interface, so calls go through the vtable; member order must match the native
    /// definition.
    /// </summary>
    [ComImport()]
    [Guid("8C4D8054-FCBA-4783-865A-7E8B3C814011")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IGMFBridgeController {
        /// <summary>
        /// bVideo and bDiscardUnconnected are COM BOOLs passed as int: nonzero means true.
        /// </summary>
        [DispId(1)]
        void AddStream([In()] int bVideo, [In()] [ComAliasName("GMFBridgeLib.eFormatType")] eFormatType AllowedTypes, [In()] int bDiscardUnconnected);

        /// <summary>
        /// The graph goes in and the filter comes back as a bare COM object, so the caller casts
        /// the result to whatever filter interface it needs.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object InsertSinkFilter([In()] [MarshalAs(UnmanagedType.IUnknown)] object pGraph);

        /// <summary>
        /// Takes two IUnknown arguments and hands back the inserted filter, again untyped.
        /// </summary>
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object InsertSourceFilter([In()] [MarshalAs(UnmanagedType.IUnknown)] object pUnkSourceGraphSinkFilter, 
                                  [In()] [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraph);

        /// <summary>
        /// strFile is marshalled as a BSTR, so a null string arrives natively as a null BSTR.
        /// </summary>
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateSourceGraph([In()] [MarshalAs(UnmanagedType.BStr)] string strFile, 
                                 [In()] [MarshalAs(UnmanagedType.IUnknown)] object pGraph);

        /// <summary>
        /// Returns a new graph object; the caller's pRenderGraph argument travels as IUnknown like
        /// every other object parameter here.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateRenderGraph([In()] [MarshalAs(UnmanagedType.IUnknown)] object pSourceGraphSinkFilter, 
                                 [In()] [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraph);

        /// <summary>
        /// Returns nothing, so success shows only as the absence of an exception.
        /// </summary>
        [DispId(6)]
        void BridgeGraphs([In()] [MarshalAs(UnmanagedType.IUnknown)] object pSourceGraphSinkFilter, 
                          [In()] [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraphSourceFilter);

        /// <summary>
        /// Also carries the handle as a 32-bit int, limiting it to handles that fit.
        /// </summary>
        [DispId(7)]
        void SetNotify([In()] [ComAliasName("GMFBridgeLib.LONG_PTR")] int hwnd, [In()] int msg);

        /// <summary>
        /// The int is passed through unchanged; no range is checked on this side.
        /// </summary>
        [DispId(8)]
        void SetBufferMinimum([In()] int nMillisecs);

        /// <summary>
        /// The native out value becomes this double return, so a failure throws instead of yielding
        /// a value.
        /// </summary>
        [DispId(9)]
        double GetSegmentTime();

        /// <summary>
        /// Takes no arguments; its effect lives entirely in the native object.
        /// </summary>
        [DispId(10)]
        void NoMoreSegments();

        /// <summary>
        /// Same retval-to-return mapping as GetSegmentTime.
        /// </summary>
        [DispId(11)]
        double GetSegmentOffset();
    }
    
    /// <summary>
    /// Redeclares every base member so the vtable slots line up; removing or reordering any of them
    /// shifts BridgeAtDiscont to the wrong slot.
    /// </summary>
    [ComImport()]
    [Guid("1CD80D64-817E-4BEB-A711-A705F7CDFADB")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IGMFBridgeController2 : IGMFBridgeController {
        /// <summary>
        /// Keeps DispId 1 as in the base, so late-bound calls by id reach the same member as
        /// through IGMFBridgeController.
        /// </summary>
        [DispId(1)]
        void AddStream([In()] int bVideo, [In()] [ComAliasName("GMFBridgeLib.eFormatType")] eFormatType AllowedTypes, [In()] int bDiscardUnconnected);

        [DispId(2)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object InsertSinkFilter([In()] [MarshalAs(UnmanagedType.IUnknown)] object pGraph);

        [DispId(3)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object InsertSourceFilter([In()] [MarshalAs(UnmanagedType.IUnknown)] object pUnkSourceGraphSinkFilter, 
                                  [In()] [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraph);

        /// <summary>
        /// Parameter marshalling must match the base declaration exactly, or calls through this
        /// interface pass differently shaped arguments.
        /// </summary>
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateSourceGraph([In()] [MarshalAs(UnmanagedType.BStr)] string strFile, 
                                 [In()] [MarshalAs(UnmanagedType.IUnknown)] object pGraph);

        [DispId(5)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateRenderGraph([In()] [MarshalAs(UnmanagedType.IUnknown)] object pSourceGraphSinkFilter, 
                                 [In()] [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraph);

        [DispId(6)]
        void BridgeGraphs([In()] [MarshalAs(UnmanagedType.IUnknown)] object pSourceGraphSinkFilter, 
                          [In()] [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraphSourceFilter);

        /// <summary>
        /// Repeats the 32-bit hwnd parameter of the base member, with the same limit.
        /// </summary>
        [DispId(7)]
        void SetNotify([In()] [ComAliasName("GMFBridgeLib.LONG_PTR")] int hwnd, [In()] int msg);

        [DispId(8)]
        void SetBufferMinimum([In()] int nMillisecs);

        [DispId(9)]
        double GetSegmentTime();

        [DispId(10)]
        void NoMoreSegments();

        /// <summary>
        /// Last redeclared slot; BridgeAtDiscont follows it, so anything inserted before this point
        /// moves that method.
        /// </summary>
        [DispId(11)]
        double GetSegmentOffset();

        /// <summary>
        /// The only member not on IGMFBridgeController; callers need this interface to use it.
        /// </summary>
        [DispId(12)]
        void BridgeAtDiscont([In()] [MarshalAs(UnmanagedType.IUnknown)] object pSourceGraphSinkFilter, 
                             [In()] [MarshalAs(UnmanagedType.IUnknown)] object pRenderGraphSourceFilter,
                             [In()] int bIsDiscontinuity);
    }

    /// <summary>
    /// The coclass interface: "new GMFBridgeController()" creates a GMFBridgeControllerClass.
    /// </summary>
    [ComImport()]
    [Guid("1CD80D64-817E-4BEB-A711-A705F7CDFADB")]
    [CoClass(typeof(GMFBridgeControllerClass))]
    public interface GMFBridgeController : IGMFBridgeController2, _IGMFBridgeEvents_Event {
    }
}
