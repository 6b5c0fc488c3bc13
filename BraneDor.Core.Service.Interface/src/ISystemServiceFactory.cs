namespace BraneDor.Core.Service.Interface
{
    /// <summary>
    /// Интерфейс фабрики системных сервисов
    /// </summary>
    public interface ISystemServiceFactory
    {
        /// <summary>
        /// Получает главного пользователя программы
        /// </summary>
        IUserPrincipal GetUserPrincipal();

        /// <summary>
        /// Получает системные настройки для гибкой работы программы
        /// </summary>
        ISystemSettings GetSystemSettings();
    }
}
