using System;
using Caliburn.Micro;

namespace BrisaNex.Infrastructure
{
    /// <summary>
    /// Caliburn.Micro's log written through NLog, one logger per type (NLog.config decides where
    /// it goes).
    /// </summary>
    public class NLogLogger : ILog
    {
        private readonly NLog.Logger _logger;

        public NLogLogger(Type type)
        {
            _logger = NLog.LogManager.GetLogger(type.FullName);
        }

        public void Error(Exception exception)
        {
            _logger.Error(exception, exception.Message);
        }
    }
}
