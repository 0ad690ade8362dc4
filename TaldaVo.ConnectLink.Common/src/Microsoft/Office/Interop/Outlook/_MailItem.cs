/*
 * Declares a COM interface for a mail item as an embedded interop type. The Guid and
 * TypeIdentifier attributes let the runtime treat it as equivalent to the Outlook type with the
 * same GUID. Each member call goes through the runtime to the COM object under its dispatch ID.
 * Only the members listed here can be reached through it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [Guid("00063034-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _MailItem
    {
        [DispId(63509)]
        Attachments Attachments
        {
            [MethodImpl(MethodImplOptions.InternalCall)] [DispId(63509)] [return: MarshalAs(UnmanagedType.Interface)] get;
        }

        [DispId(37120)]
        string Body
        {
            // Strings cross as BSTRs in both directions, so the getter hands back the COM object's
            // text as a .NET string.
            [MethodImpl(MethodImplOptions.InternalCall)] [DispId(37120)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [MethodImpl(MethodImplOptions.InternalCall)] [DispId(37120)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        [DispId(55)]
        string Subject
        {
            [MethodImpl(MethodImplOptions.InternalCall)] [DispId(55)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [MethodImpl(MethodImplOptions.InternalCall)] [DispId(55)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        /// <summary>
        /// Modal is marshalled as a VARIANT and marked optional, so C# callers may call Display()
        /// with no argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61606)]
        void Display([In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Modal);

        [DispId(62468)]
        string HTMLBody
        {
            [MethodImpl(MethodImplOptions.InternalCall)] [DispId(62468)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [MethodImpl(MethodImplOptions.InternalCall)] [DispId(62468)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        [DispId(63508)]
        Recipients Recipients
        {
            [MethodImpl(MethodImplOptions.InternalCall)] [DispId(63508)] [return: MarshalAs(UnmanagedType.Interface)] get;
        }

        [DispId(64073)]
        OlBodyFormat BodyFormat
        {
            [MethodImpl(MethodImplOptions.InternalCall)] [DispId(64073)] get;
            [MethodImpl(MethodImplOptions.InternalCall)] [DispId(64073)] [param: In] set;
        }
    }
}
