namespace BraneDor.Core.Service.Interface
{
    /// <summary>
    /// Интерфейс сервиса работы с почтой
    /// </summary>
    public interface IMailService
    {
        /// <summary>
        /// Регулярное выражение для проверки правильности Email
        /// </summary>
        System.Text.RegularExpressions.Regex RgxEmail { get; }
        /// <summary>
        /// Выполняет отправку сообщения с ошибкой разработчику
        /// </summary>
        /// <param name="errorMessage">Сообщение с ошибкой</param>
        void SendErrorEmail(string errorMessage);

        /// <summary>
        /// Выполняет отправку подписанного документа
        /// </summary>
        /// <param name="to">Адрес получателя</param>
        /// <param name="subj">Тема сообщения</param>
        /// <param name="body">Тело сообщения</param>
        /// <param name="attachPath">Путь к вложенному файлу</param>
        void SendSignedDoc(string to, string subj, string body, string attachPath, bool autoSend = false);
    }
}
