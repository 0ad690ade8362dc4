/*
 * Caliburn.Micro bootstrapper for the tray app. It builds a MEF container over the executing
 * assembly and resolves every IoC request through it. At startup it creates the main window
 * through TrayWindowManager, loads locale data to set the title, and reads command-line arguments
 * to decide whether to show a product-updated toast. Closing the window only hides it, so the same
 * window is reused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using TorveZo.Hqx.Common;
using TorveZo.Hqx.Locale;
using TorveZo.Hqx.Notifications.ViewModels;

namespace TorveZo.Hqx.Notifications
{
    /// <summary>
    /// The bootstrapper for the tray notifications app.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private CompositionContainer _container;
        private Window _mainWindow;

        public AppBootstrapper()
            : base(true)
        {
            // Initialize runs the Caliburn.Micro startup sequence, including Configure, so the
            // container exists before OnStartup resolves services through IoC.
            Initialize();
        }


        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Open window here, so it can be shown under the tray instead of under main window.
            var tasksVM = IoC.Get<TaskWindowViewModel>();
            var manager = IoC.Get<TrayWindowManager>();
            _mainWindow = manager.CreateMainWindow(tasksVM);
            _mainWindow.Closing += _mainWindow_Closing;
            _mainWindow.MinHeight = 240;
            _mainWindow.MinWidth = 320;

            // set title bar text
            var assemblyDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // A null directory skips both the title and the argument handling below.
            if (assemblyDirectory == null)
                return;
            var defaultLocaleFolder = System.IO.Path.Combine(assemblyDirectory, "Locale");
            if (!Directory.Exists(defaultLocaleFolder)) Directory.CreateDirectory(defaultLocaleFolder);
            LocaleSelector.Instance.LoadDataPath(defaultLocaleFolder);
            _mainWindow.Title = LocaleSelector.GetValue("TaskWindowName");

            // Show the product updated toast when both the "p" (product) and "v" (version) parameters exist
            var strArrayInput = string.Join(" ", e.Args).Split(new[] {'-'}, StringSplitOptions.RemoveEmptyEntries);
            var parameters = new Dictionary<string, string>();
            foreach (var arr in strArrayInput)
            {
                var kvp = arr.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                // Segments with only a key and no value are ignored.
                if (kvp.Length >= 2)
                {
                    if (kvp.Length > 2)
                    {
                        // Extra tokens are joined back into the value, so "p My App" gives p = "My
                        // App".
                        for (var i = 2; i < kvp.Length; i++)
                        {
                            kvp[1] = string.Join(" ", new[] {kvp[1], kvp[i]});
                        }
                    }

                    // A key repeated on the command line makes Add throw.
                    parameters.Add(kvp[0], kvp[1]);
                }
            }

            if (parameters.ContainsKey("p") && parameters.ContainsKey("v"))
            {
                var title = LocaleSelector.GetValue("ProductUpdatedTitle");
                var msg = string.Format(LocaleSelector.GetValue("ProductUpdatedText"), parameters["p"], parameters["v"]);
                var linkName = LocaleSelector.GetValue("HQxTaskBalloon_RunHQText");
                tasksVM.CreateHqxTaskToast(title, msg, linkName, TorveZo.Hqx.Common.Path.SyviVex.ApplicationExecutablePath);
            }
        }

        protected void _mainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding the window keeps it alive for later use instead of
            // destroying it.
            e.Cancel = true;
            _mainWindow.Hide();
        }

        protected override void Configure()
        {
            // AssemblySource.Instance holds the assemblies from SelectAssemblies, which here is
            // only the executing assembly.
            _container = new CompositionContainer(
                new AggregateCatalog(AssemblySource.Instance.Select(x => new AssemblyCatalog(x))));

            var batch = new CompositionBatch();

            batch.AddExportedValue<IWindowManager>(new WindowManager());
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            // Registering the container itself lets composed parts import it.
            batch.AddExportedValue(_container);

            _container.Compose(batch);
        }

        protected override object GetInstance(Type serviceType, string key)
        {
            // An empty key falls back to the type's MEF contract name, so IoC.Get<T>() resolves by
            // type.
            var contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(serviceType) : key;
            var exports = _container.GetExportedValues<object>(contract);

            // Materialising once avoids enumerating the exports twice.
            var exportedValues = exports as object[] ?? exports.ToArray();
            if (exportedValues.Any())
                return exportedValues.First();

            // No matching export is an error rather than a null result.
            throw new Exception(string.Format("Could not locate any instances of contract {0}.", contract));
        }


        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] {Assembly.GetExecutingAssembly()};
        }
    }
}
