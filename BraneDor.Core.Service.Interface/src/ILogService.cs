namespace BraneDor.Core.Service.Interface
{
    /// <summary>
    /// Интерфейс сервиса логирования
    /// </summary>
    public interface ILogService
    {
        /// <summary>
        /// Выполняет записать предопреждения в лог
        /// </summary>
        void ToShowWarning(string msg);

        /// <summary>
        /// Выполняет запись ошибки оператора в лог
        /// </summary>
        /// <param name="ex">Исключение</param>
        /// <param name="isCritical">Критическое ли</param>
        /// <param name="msgFormatOrResourceId">Формат сообщения или идентификатор ресурса</param>
        /// <param name="list">Перечень аргументов</param>
        void ToLogException(System.Exception ex, bool isCritical, string msgFormatOrResourceId, params object[] list);
    }
}
