namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// One property value tied to a key identified by serial number, EDRPOU or DRFO code.
    /// </summary>
    public interface ICommitmentItem
    {
        //Серійний номер
        string SerialNumber { get; set; }
        //ЄДРПОУ
        string Edrpou { get; set; }
        //ДРФО
        string Drfo { get; set; }
        //Значення властивості
        string Value { get; set; }
    }
}
