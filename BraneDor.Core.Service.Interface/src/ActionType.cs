namespace BraneDor.Core.Service.Interface
{
    /// <summary>
    /// Tells the shared signature action window which operation it is running.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Default value, meaning no specific operation was chosen.
        /// </summary>
        None,
        Sign,
        Encrypt,
        Decrypt,
        //Имя, которым пользуется Common.GetLibraryTypes
        DECRYPT = Decrypt,
        //Проверка подписи
        VERIFY
    }
}
