namespace BraneDor.Repository.FileStorage
{
    /// <summary>
    /// Статусы файлов для FileStorage
    /// </summary>
    public enum EFileStatus
    {
        /// <summary>
        /// Активный
        /// </summary>
        Active,

        /// <summary>
        /// Удаленный
        /// </summary>
        Deleted
    }
}
