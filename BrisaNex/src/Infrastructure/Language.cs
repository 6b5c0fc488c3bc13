namespace BrisaNex.Infrastructure
{
    /// <summary>
    /// Язык интерфейса
    /// </summary>
    public enum Language
    {
        English,
        Russian,
        Ukraine
    }
}
