namespace BrisaNex.ViewsHelpers.AdditionalClasses
{
    /// <summary>
    /// Тип сертификата в списке сертификатов
    /// </summary>
    public enum CertTypes
    {
        KeyEx,
        KeySign,
        CADSE,
        SSL,
        IITSign,
        IITEx,
        ISCKeysStorageSign,
        ISCKeysStorageEx
    }
}
