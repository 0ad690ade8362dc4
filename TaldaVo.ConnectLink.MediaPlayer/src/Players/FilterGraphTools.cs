using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    /// <summary>
    /// Adds filters to a graph by device name, device path or class id, and takes a graph apart.
    /// </summary>
    public static class FilterGraphTools
    {
        private static readonly Guid VideoMixingRenderer9Clsid = new Guid("51b4abf3-748f-4e3b-a276-c828330e926a");

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(int reserved, out IBindCtx context);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int MkParseDisplayName(IBindCtx context, string displayName, out int eaten, out IMoniker moniker);

        /// <summary>
        /// Adds the device of the category with this friendly name, or returns null when there is
        /// none.
        /// </summary>
        public static IBaseFilter AddFilterByName(IGraphBuilder graphBuilder, Guid deviceCategory, string friendlyName)
        {
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(deviceCategory))
            {
                if (device.Name == friendlyName)
                {
                    return addMoniker(graphBuilder, device.Mon, friendlyName);
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the device whose moniker has this display name, or returns null when it can't be
        /// parsed.
        /// </summary>
        public static IBaseFilter AddFilterByDevicePath(IGraphBuilder graphBuilder, string devicePath, string name)
        {
            IBindCtx context;
            DsError.ThrowExceptionForHR(CreateBindCtx(0, out context));
            try
            {
                int eaten;
                IMoniker moniker;
                if (MkParseDisplayName(context, devicePath, out eaten, out moniker) != 0 || moniker == null)
                {
                    return null;
                }
                return addMoniker(graphBuilder, moniker, name);
            }
            finally
            {
                Marshal.ReleaseComObject(context);
            }
        }

        public static IBaseFilter AddFilterFromClsid(IGraphBuilder graphBuilder, Guid clsid, string name)
        {
            IBaseFilter filter = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(clsid));
            DsError.ThrowExceptionForHR(graphBuilder.AddFilter(filter, name));
            return filter;
        }

        public static bool FilterIsPresent(Guid deviceCategory, string friendlyName)
        {
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(deviceCategory))
            {
                if (device.Name == friendlyName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the Video Mixing Renderer 9 can be created on this machine.
        /// </summary>
        public static bool IsVMR9Present()
        {
            try
            {
                object renderer = Activator.CreateInstance(Type.GetTypeFromCLSID(VideoMixingRenderer9Clsid, true));
                Marshal.ReleaseComObject(renderer);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void DisconnectAllPins(IGraphBuilder graphBuilder)
        {
            foreach (IBaseFilter filter in getFilters(graphBuilder))
            {
                IEnumPins pins;
                DsError.ThrowExceptionForHR(filter.EnumPins(out pins));
                IPin[] pin = new IPin[1];
                while (pins.Next(1, pin, IntPtr.Zero) == 0)
                {
                    DsError.ThrowExceptionForHR(pin[0].Disconnect());
                    Marshal.ReleaseComObject(pin[0]);
                }
                Marshal.ReleaseComObject(pins);
                Marshal.ReleaseComObject(filter);
            }
        }

        public static void RemoveAllFilters(IGraphBuilder graphBuilder)
        {
            // The filters are listed first, because removing one while enumerating spoils the
            // enumeration.
            foreach (IBaseFilter filter in getFilters(graphBuilder))
            {
                DsError.ThrowExceptionForHR(graphBuilder.RemoveFilter(filter));
                Marshal.ReleaseComObject(filter);
            }
        }

        private static List<IBaseFilter> getFilters(IGraphBuilder graphBuilder)
        {
            List<IBaseFilter> filters = new List<IBaseFilter>();
            IEnumFilters enumFilters;
            DsError.ThrowExceptionForHR(graphBuilder.EnumFilters(out enumFilters));
            IBaseFilter[] filter = new IBaseFilter[1];
            while (enumFilters.Next(1, filter, IntPtr.Zero) == 0)
            {
                filters.Add(filter[0]);
            }
            Marshal.ReleaseComObject(enumFilters);
            return filters;
        }

        private static IBaseFilter addMoniker(IGraphBuilder graphBuilder, IMoniker moniker, string name)
        {
            object source;
            Guid filterId = typeof(IBaseFilter).GUID;
            moniker.BindToObject(null, null, ref filterId, out source);
            IBaseFilter filter = (IBaseFilter)source;
            DsError.ThrowExceptionForHR(graphBuilder.AddFilter(filter, name));
            return filter;
        }
    }
}
