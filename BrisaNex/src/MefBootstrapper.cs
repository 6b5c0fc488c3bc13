/*
 * Starts the application on Caliburn.Micro with a MEF container as its service locator. The static
 * constructor points all Caliburn logging at NLogLogger. Configure then builds the container from
 * the assemblies that SelectAssemblies supplies and registers shared services in it. GetInstance,
 * GetAllInstances and TryResolveEventAgregattor all look exports up in that container by contract
 * name, so none of them can succeed before Configure has run. Unhandled dispatcher exceptions are
 * unwrapped, logged and shown, and some of them end the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using BraneDor.Core.Service.Interface;
using BraneDor.Core.Utilities;
using BrisaNex.AoIntegration;
using BrisaNex.Infrastructure;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Repository;
using Caliburn.Micro;
using ILog = Caliburn.Micro.ILog;

namespace BrisaNex
{
    public class MefBootstrapper : Bootstrapper<IShellViewModel>
    {
        //https://msdn.microsoft.com/ru-ru/library/ff633241(v=vs.100).aspx
        // https://caliburnmicro.codeplex.com/wikipage?title=MEF
        //http://www.devart.com/ru/spcomn-library/spcomn7/quick-start/composition-architecture-mef.html
        // https://caliburnmicro.com/documentation/bootstrapper
        // https://www.codeproject.com/articles/488968/caliburn-micro-hands-on-part-introduction-and-boot
        // http://www.codeproject.com/Articles/609566/Introduction-to-Caliburn-Micro
        // http://www.codeproject.com/Articles/477964/Access-MEF-exports-with-Caliburn-Micro
        private CompositionContainer _container;

        /// <summary>
        /// Static and shared by every instance; the static constructor creates it after GetLog has
        /// been replaced, so it is always an NLogLogger.
        /// </summary>
        private static readonly ILog Log;

        static MefBootstrapper()
        {
            // GetLog must be replaced before the logger on the next line is requested, otherwise
            // Log would come from Caliburn's default factory instead of NLogLogger.
            LogManager.GetLog = type => new NLogLogger(type);
            Log = LogManager.GetLog(typeof(NLogLogger));
        }

       /// <summary>
       /// Пробует получить экземпляр класса для агрегатора событий.
       /// </summary>
       /// <param name="agregattor">Экземпляр агрегатора событий.</param>
        public bool TryResolveEventAgregattor(out IEventAggregator agregattor)
        {
            bool result = true;
            // The lookup uses the contract name of IEventAggregator, so it finds the
            // EventAggregator added in Configure. Any failure, including a null _container before
            // Configure, returns false with agregattor set to null.
            try
            {
                var contractName = AttributedModelServices.GetContractName(typeof(IEventAggregator));
                agregattor = (_container.GetExportedValue<object>(contractName)) as IEventAggregator; 
            }
            catch
            {
                agregattor = null;
                result = false;
            }

            return result;
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            base.OnStartup(sender, e);

            // The cast throws InvalidCastException if the running Application is not App.
            var app = (App)Application;
            // Environment.GetCommandLineArgs puts the executable path first, so HandleArguments
            // receives it along with the user arguments.
            app.HandleArguments(Environment.GetCommandLineArgs());
        }

        protected override void Configure()
        {
            // AssemblySource.Instance is filled from SelectAssemblies before Configure runs, so
            // only the executing assembly's parts are discovered here.
            _container = new CompositionContainer(
                new AggregateCatalog(
                    AssemblySource.Instance.Select(x => new AssemblyCatalog(x)).OfType<ComposablePartCatalog>()));

            // Values added to the batch become importable only after Compose below. WindowManager
            // and EventAggregator are single instances, so every importer gets the same object.
            var batch = new CompositionBatch();

            batch.AddExportedValue<IWindowManager>(new WindowManager());
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            batch.AddExportedValue(new TypeCatalog(typeof(GroupRepository)));
            batch.AddExportedValue(new TypeCatalog(typeof(IShellViewModel)));
            batch.AddExportedValue(Log);
            // The container exports itself, so parts can import CompositionContainer directly.
            batch.AddExportedValue(_container);

            _container.Compose(batch);

            // The documents read the licences through the factory.
            Factory<ILicenseProxy>.Instance(new LicenseProxyVisual());
        }

        protected override object GetInstance(Type serviceType, string key)
        {
            // A non-empty key takes precedence over the type. With a null key, ShellView's call
            // for IShellViewModel uses that type's contract name.
            var contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(serviceType) : key;
            var exports = _container.GetExportedValues<object>(contract);
            
            // The result is materialized once, so Any and First do not enumerate the exports
            // twice. When several exports exist, the first is returned.
            var enumerable = exports as object[] ?? exports.ToArray();
            if (enumerable.Any()) return enumerable.First();

            throw new Exception(string.Format("Could not locate any instances of contract {0}.", contract));
        }

        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            // No key is involved here. When nothing is exported, the result is an empty sequence
            // rather than an exception.
            var values = _container.GetExportedValues<object>(AttributedModelServices.GetContractName(serviceType));
            return values;
        }

        protected override void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception exeption = e.Exception;
            // Walks to the innermost exception, so the log and the dialog show the root cause
            // rather than a wrapper.
            while (exeption.InnerException != null)
            {
                exeption = exeption.InnerException;
            }

            Log.Error(exeption);

            e.Handled = true; // Обязательно! чтобы Приложение не закрывалось

            // 0x800401D0 - CyptoAPI is not installed on OS
            var sysEx = exeption as SystemException;
            // Each SystemException path ends in Environment.Exit(1), except the message-code
            // match, which returns right after its dialog. Any other exception is only shown, and
            // the application keeps running.
            if (sysEx != null)
            {
                // The case is recognised only by text in the exception message.
                if (exeption.Message.Contains("0x800401D0"))
                {
                    // Нужно установить КриптоПро
                    WpfMessageHelper.ShowError(Properties.Resources.Error, Properties.Resources.Error + ": " + exeption.Message);
                    return;
                }
                // For details: https://connect.microsoft.com/VisualStudio/feedback/details/466424/system-base-exception-object-type-dynamictype-wont-get-loaded
                else if(sysEx is ReflectionTypeLoadException)
                {
                    var refExc = exeption as ReflectionTypeLoadException;
                    bool isOblanoException = false;
                    foreach (var lExc in refExc.LoaderExceptions)
                    {
                        // Once a loader message naming the library is found, the flag stays true.
                        // The loop still logs every loader exception.
                        if (!isOblanoException)
                            isOblanoException = lExc.Message.Contains("PelleNia.dll");
                        Log.Error(lExc);
                    }

                    if (isOblanoException)
                    {
                        WpfMessageHelper.ShowError(Properties.Resources.SystemError, "Для коректної роботи програми Арт-Крипто у вашій операційній системі відсутній обов’язковий набір бібліотек.\r\nНеобхідні інсталяційні пакети можна знайти за посиланням у розділі \"Додаткові компоненти\".\r\nhttps://downloads.example/product/\r\nДля завершення встановлення потрібно інсталювати:\r\n -Microsoft Visual C++ Redistributable(X86)\r\n -Microsoft Visual C++ Redistributable(X64)\r\nПісля встановлення необхідних компонентів повторіть спробу запуску програми.");
                    }
                    else
                    {
                        WpfMessageHelper.ShowError(Properties.Resources.SystemError, Properties.Resources.SystemErrorMsg + " " + exeption.Message);
                    }
                }
                else 
                {
                    WpfMessageHelper.ShowError(Properties.Resources.SystemError, Properties.Resources.SystemErrorMsg + " " + exeption.Message);
                }

                // Because the event is already marked handled, this explicit exit is what ends the
                // process.
                Environment.Exit(1);
            }
            else 
            {
                WpfMessageHelper.ShowError(Properties.Resources.Error, Properties.Resources.Error + ": " + exeption.Message);
            }
        }

        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            // Only this assembly is scanned, so parts exported from referenced assemblies never
            // enter the catalog.
            yield return Assembly.GetExecutingAssembly();
        }
    }
}
