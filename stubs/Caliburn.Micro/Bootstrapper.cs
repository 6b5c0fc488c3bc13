// Stand-in for Caliburn.Micro 1.x: Bootstrapper<TRootModel>, as BrisaNex's MefBootstrapper
// derives from it. Declared in the application's resources, it joins the running application:
// it selects the assemblies, lets the derived class configure its container, points IoC at it
// and shows the root view model's view at start-up.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class Bootstrapper<TRootModel>
    {
        public Bootstrapper()
        {
            Application = Application.Current;
            if (Application == null)
                return;

            Execute.InitializeWithDispatcher();
            foreach (var assembly in SelectAssemblies())
                AssemblySource.Instance.Add(assembly);
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;

            Application.Startup += OnStartup;
            Application.DispatcherUnhandledException += OnUnhandledException;
        }

        protected Application Application { get; set; }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        /// <summary>
        /// Shows the view of the root view model in a window.
        /// </summary>
        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
            var windowManager = IoC.GetInstance(typeof(IWindowManager), null) as WindowManager ?? new WindowManager();
            windowManager.ShowWindow(IoC.GetInstance(typeof(TRootModel), null));
        }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }
}
