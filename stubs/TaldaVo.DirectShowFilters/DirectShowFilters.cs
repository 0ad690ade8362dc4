// Stand-in for the COM interop of TaldaVo's own DirectShow filters: the multi-frame dropper (text
// overlay, rotation and frame rates for the user and autolog streams, with a per-frame callback)
// and the MPEG-4 demultiplexer. Only the called members are declared, written from their callers;
// the class ids are placeholders, so the filters are created only where the native filters are
// registered under them, which is not the case here.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaldaVo.DirectShowFilters
{
    [StructLayout(LayoutKind.Sequential)]
    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// Called by the frame dropper for each frame it passes on the user or autolog stream.
    /// </summary>
    [ComImport, Guid("4e0b7a52-9c1d-4b8e-a3f7-2d6c5e8f1a01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFrameDeliverCallback
    {
        void UserFrameDelivered(int frameNumber);
        void AutologFrameDelivered(int frameNumber);
    }

    [ComImport, Guid("4e0b7a52-9c1d-4b8e-a3f7-2d6c5e8f1a02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMultiFrameDropperFilter
    {
        void InsertText([MarshalAs(UnmanagedType.LPWStr)] string text, out uint textId, uint foreground, uint background, IntPtr font, ref tagRECT rect, uint formatFlags);
        void SetText(uint textId, [MarshalAs(UnmanagedType.LPWStr)] string text);
        void SetTextAttributes(uint textId, uint foreground, uint background, IntPtr font, ref tagRECT rect, uint formatFlags);
        void SetTextOutline(uint textId, int outline, uint width);
        void RemoveText(uint textId);
        void SetRotationAngleInDegrees(int degrees);
        void SetRotateUserVideo(int rotate);
        void SetRotateAutologVideo(int rotate);
        void SetApplyTextUserVideo(int apply);
        void SetApplyTextAutologVideo(int apply);
        void UserVideoOn();
        void UserVideoOff();
        void AutologVideoOn();
        void AutologVideoOff();
        void RegisterUserFrameCallback(IFrameDeliverCallback callback);
        void RegisterAutologFrameCallback(IFrameDeliverCallback callback);
        void GetUserFramesPerSecond(out float framesPerSecond);
        void SetUserFramesPerSecond(float framesPerSecond);
        void GetAutologFramesPerSecond(out float framesPerSecond);
        void SetAutologFramesPerSecond(float framesPerSecond);
        void SetUserFrameDropperStatus(int dropFrames);
        void SetAutologFrameDropperStatus(int dropFrames);
    }

    [ComImport, Guid("4e0b7a52-9c1d-4b8e-a3f7-2d6c5e8f1a03"), ClassInterface(ClassInterfaceType.None)]
    public class MultiFrameDropperFilterClass : IMultiFrameDropperFilter
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InsertText([MarshalAs(UnmanagedType.LPWStr)] string text, out uint textId, uint foreground, uint background, IntPtr font, ref tagRECT rect, uint formatFlags);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetText(uint textId, [MarshalAs(UnmanagedType.LPWStr)] string text);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetTextAttributes(uint textId, uint foreground, uint background, IntPtr font, ref tagRECT rect, uint formatFlags);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetTextOutline(uint textId, int outline, uint width);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void RemoveText(uint textId);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetRotationAngleInDegrees(int degrees);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetRotateUserVideo(int rotate);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetRotateAutologVideo(int rotate);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetApplyTextUserVideo(int apply);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetApplyTextAutologVideo(int apply);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UserVideoOn();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UserVideoOff();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AutologVideoOn();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AutologVideoOff();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void RegisterUserFrameCallback(IFrameDeliverCallback callback);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void RegisterAutologFrameCallback(IFrameDeliverCallback callback);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetUserFramesPerSecond(out float framesPerSecond);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetUserFramesPerSecond(float framesPerSecond);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetAutologFramesPerSecond(out float framesPerSecond);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetAutologFramesPerSecond(float framesPerSecond);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetUserFrameDropperStatus(int dropFrames);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetAutologFrameDropperStatus(int dropFrames);
    }

    [ComImport, Guid("4e0b7a52-9c1d-4b8e-a3f7-2d6c5e8f1a04"), ClassInterface(ClassInterfaceType.None)]
    public class Mpeg4DemultiplexorClass
    {
    }
}
