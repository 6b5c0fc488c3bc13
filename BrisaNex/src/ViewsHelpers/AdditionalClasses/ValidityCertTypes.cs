namespace BrisaNex.ViewsHelpers.AdditionalClasses
{
    /// <summary>
    /// Состояние проверки сертификата
    /// </summary>
    public enum ValidityCertTypes
    {
        UnknownValidity,
        CheckedValidity,
        DamagedValidity,
        ExpiredValidity
    }
}
