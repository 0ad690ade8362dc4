/*
 * Dispatch-only callback interface: the COM object invokes OnEndOfSegment by dispatch id 1, with
 * no arguments.
 */
namespace GMFBridgeLib {
    using System;
    using System.Runtime.InteropServices;

    [ComImport()]
    [Guid("0732D4D6-96F5-46F6-B687-1DB7CD36D413")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IGMFBridgeEvents {
        [DispId(0x00000001)]
        void OnEndOfSegment();
    }
}
