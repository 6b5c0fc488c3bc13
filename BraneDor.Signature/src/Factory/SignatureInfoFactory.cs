namespace BraneDor.Signature.Factory
{
    public class SignatureInfoFactory : BraneDor.Factory.FactoryBase<ISignatureInfo>
    {
        public static ISignatureInfo NewInstance()
        {
            // Type and assembly come from the SignatureInfo element of the currently selected
            // signature entry.
            return NewInstance(SignatureConfig.Configuration.SignatureInfoConfig.Type,
                               SignatureConfig.Configuration.SignatureInfoConfig.Assembly);
        }
    }
}
