// Stand-in for Caliburn.Micro's WPF window manager, view locator and binder (Caliburn.Micro.Platform, not
// served), with the members the tray program calls: a view model "X.ViewModels.FooViewModel" is shown
// through the view "X.Views.FooView".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
        void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, context, settings).ShowDialog();
        }

        public virtual void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var popup = new Popup
            {
                Child = ViewLocator.LocateForModel(rootModel, null, context),
                Placement = PlacementMode.MousePoint,
                AllowsTransparency = true,
                StaysOpen = false
            };
            ViewModelBinder.Bind(rootModel, popup, null);
            ApplySettings(popup, settings);
            var deactivatable = rootModel as IDeactivate;
            if (deactivatable != null) popup.Closed += (s, e) => deactivatable.DeactivateAsync(true);
            (rootModel as IActivate)?.ActivateAsync();
            popup.IsOpen = true;
        }

        /// <summary>Builds the window of a view model, binds and activates it; closing the window deactivates it.</summary>
        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = EnsureWindow(rootModel, ViewLocator.LocateForModel(rootModel, null, context), isDialog);
            ViewModelBinder.Bind(rootModel, view, context);
            ApplySettings(view, settings);
            var deactivatable = rootModel as IDeactivate;
            if (deactivatable != null) view.Closed += (s, e) => deactivatable.DeactivateAsync(true);
            (rootModel as IActivate)?.ActivateAsync();
            return view;
        }

        protected virtual Window EnsureWindow(object model, object view, bool isDialog)
        {
            return view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
        }

        private static void ApplySettings(object target, IEnumerable<KeyValuePair<string, object>> settings)
        {
            if (settings == null) return;
            foreach (var pair in settings)
            {
                var property = target.GetType().GetProperty(pair.Key);
                if (property != null) property.SetValue(target, pair.Value, null);
            }
        }
    }

    public static class ViewLocator
    {
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            var modelType = model.GetType();
            var viewTypeName = modelType.FullName.Replace(".ViewModels.", ".Views.");
            if (viewTypeName.EndsWith("ViewModel")) viewTypeName = viewTypeName.Substring(0, viewTypeName.Length - "Model".Length);
            var viewType = AssemblySource.Instance.Concat(new[] { modelType.Assembly })
                .Select(assembly => assembly.GetType(viewTypeName)).FirstOrDefault(type => type != null);
            if (viewType == null) return new TextBlock { Text = "Cannot find view for " + modelType + "." };
            return (UIElement)Activator.CreateInstance(viewType);
        }
    }

    public static class ViewModelBinder
    {
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var element = view as FrameworkElement;
            if (element != null) element.DataContext = viewModel;
            var viewAware = viewModel as IViewAware;
            if (viewAware != null) viewAware.AttachView(view, context);
        }
    }
}
