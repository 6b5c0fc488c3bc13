namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// Links a signer to the allowed time gap relative to another signature.
    /// </summary>
    public interface IRelation
    {
        //Ідентифікатор підписанта
        string SignerId { get; set; }
        //Максимальна різниця у часі
        IMaxDelta MaxDelta { get; set; }
    }
}
