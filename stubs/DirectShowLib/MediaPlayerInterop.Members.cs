// Stand-in for DirectShowLib (DirectShow COM interop), which no registry serves: the members that
// the media player (TaldaVo.ConnectLink.MediaPlayer) calls on the constant and error classes of Types.cs, and DsFindPin. The
// interface members that TaldaVo.ConnectLink.MediaPlayer calls stand in Interfaces.cs, in one declaration each, so that their
// vtable order does not hang on the order in which the files are compiled.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static partial class MediaType
    {
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00aa00389b71");
        public static readonly Guid AuxLine21Data = new Guid("670aea80-3a82-11d0-b79b-00aa003767a7");
    }

    public static partial class FormatType
    {
        public static readonly Guid VideoInfo2 = new Guid("f72a76a0-eb0a-11d0-ace4-0000c0cc16ba");
    }

    public static partial class DsError
    {
        [DllImport("quartz.dll", CharSet = CharSet.Unicode, EntryPoint = "AMGetErrorTextW")]
        private static extern int AMGetErrorText(int hr, System.Text.StringBuilder buffer, int length);

        /// <summary>
        /// DirectShow's text for an HRESULT; where quartz.dll can't be had, the runtime's text.
        /// </summary>
        public static string GetErrorText(int hr)
        {
            try
            {
                System.Text.StringBuilder buffer = new System.Text.StringBuilder(160);
                if (AMGetErrorText(hr, buffer, buffer.Capacity) > 0)
                {
                    return buffer.ToString();
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            Exception exception = Marshal.GetExceptionForHR(hr);
            return exception != null ? exception.Message : string.Format("0x{0:x8}", hr);
        }
    }

    /// <summary>
    /// Finds a filter's pin by direction, name or connection state; null when there is none.
    /// </summary>
    public static class DsFindPin
    {
        public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index)
        {
            return Find(filter, index, pin =>
            {
                PinDirection pinDirection;
                return pin.QueryDirection(out pinDirection) == 0 && pinDirection == direction;
            });
        }

        public static IPin ByName(IBaseFilter filter, string name)
        {
            return Find(filter, 0, pin =>
            {
                PinInfo info;
                if (pin.QueryPinInfo(out info) != 0)
                {
                    return false;
                }
                if (info.filter != null)
                {
                    Marshal.ReleaseComObject(info.filter);
                }
                return info.name == name;
            });
        }

        public static IPin ByConnectionStatus(IBaseFilter filter, PinConnectedStatus status, int index)
        {
            return Find(filter, index, pin =>
            {
                IPin connectedTo;
                bool connected = pin.ConnectedTo(out connectedTo) == 0 && connectedTo != null;
                if (connectedTo != null)
                {
                    Marshal.ReleaseComObject(connectedTo);
                }
                return connected == (status == PinConnectedStatus.Connected);
            });
        }

        /// <summary>
        /// The index-th pin (from 0) that matches; the pins passed over are released.
        /// </summary>
        private static IPin Find(IBaseFilter filter, int index, Func<IPin, bool> matches)
        {
            if (filter == null)
            {
                return null;
            }
            IEnumPins pins;
            if (filter.EnumPins(out pins) != 0 || pins == null)
            {
                return null;
            }
            try
            {
                IPin[] pin = new IPin[1];
                while (pins.Next(1, pin, IntPtr.Zero) == 0)
                {
                    if (matches(pin[0]) && index-- == 0)
                    {
                        return pin[0];
                    }
                    Marshal.ReleaseComObject(pin[0]);
                }
                return null;
            }
            finally
            {
                Marshal.ReleaseComObject(pins);
            }
        }
    }
}
