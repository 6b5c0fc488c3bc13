namespace BrisaNex.Models
{
    /// <summary>
    /// Параметр конфигурационного файла
    /// </summary>
    public class ConfigParameter
    {
        /// <summary>
        /// Ключ параметра
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Значение параметра
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Значение исходное?
        /// </summary>
        public bool IsOriginal { get; set; }
    }
}
