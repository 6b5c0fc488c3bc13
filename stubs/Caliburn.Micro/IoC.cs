// Stand-in for Caliburn.Micro 1.x: IoC, AssemblySource, LogManager and ILog, as BrisaNex calls
// them. IoC answers through the bootstrapper's GetInstance and GetAllInstances once it has run.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Caliburn.Micro
{
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) =>
        {
            throw new InvalidOperationException("IoC is not initialized.");
        };

        public static Func<Type, IEnumerable<object>> GetAllInstances = service =>
        {
            throw new InvalidOperationException("IoC is not initialized.");
        };
    }

    /// <summary>
    /// The assemblies searched for views and parts: the ones the bootstrapper selects.
    /// </summary>
    public static class AssemblySource
    {
        public static readonly BindableCollection<Assembly> Instance = new BindableCollection<Assembly>();
    }

    public interface ILog
    {
        void Error(Exception exception);
    }

    public static class LogManager
    {
        private static readonly ILog NullLog = new NullLogger();

        /// <summary>
        /// The log for a type; writes nothing until the application sets its own factory.
        /// </summary>
        public static Func<Type, ILog> GetLog = type => NullLog;

        private sealed class NullLogger : ILog
        {
            public void Error(Exception exception)
            {
            }
        }
    }
}
