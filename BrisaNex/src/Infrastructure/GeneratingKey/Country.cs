namespace BrisaNex.Infrastructure.GeneratingKey
{
    /// <summary>
    /// Страна владельца сертификата (двухбуквенный код ISO 3166)
    /// </summary>
    public enum Country
    {
        UA
    }
}
