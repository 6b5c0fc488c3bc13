namespace BraneDor.Core.Service.Interface
{
    /// <summary>
    /// Интерфейс для работы с настройками системы
    /// </summary>
    public interface ISystemSettings
    {
        /// <summary>
        /// Возвращает email, с которого отправляется сообщение об ошибках
        /// </summary>
        string EmailAddressFrom { get; }

        /// <summary>
        /// Возвращает email разработчика для отправки сообщений об ошибках
        /// </summary>
        string ErrorEmailAddressTo { get; }

        /// <summary>
        /// Возвращает почтовый сервер
        /// </summary>
        string SmtpServer { get; }

    }
}
