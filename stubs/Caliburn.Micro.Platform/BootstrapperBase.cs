// Stand-in for Caliburn.Micro's WPF bootstrapper and assembly source (Caliburn.Micro.Platform, not served),
// with the members the tray program calls; IoC, Execute and the screens come from the served Caliburn.Micro.Core.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>The assemblies searched for views and exports.</summary>
    public static class AssemblySource
    {
        public static readonly IObservableCollection<Assembly> Instance = new BindableCollection<Assembly>();
    }

    /// <summary>Starts the framework: UI-thread dispatching, assemblies, IoC, and the application's Startup.</summary>
    public abstract class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        public void Initialize()
        {
            if (_isInitialized) return;
            _isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            AssemblySource.Instance.Clear();
            AssemblySource.Instance.AddRange(SelectAssemblies());
            Configure();
            IoC.GetInstance = GetInstance;

            if (_useApplication && Application.Current != null)
            {
                Application.Current.Startup += OnStartup;
            }
        }

        protected virtual void Configure()
        {
        }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }
    }
}
