namespace BraneDor.Signature.Factory
{
    public class SignaturePropertyFactory : BraneDor.Factory.FactoryBase<ISignatureProperty>
    {
        public static ISignatureProperty NewInstance()
        {
            // Type and assembly come from the SignatureProperty element of the currently selected
            // signature entry.
            return NewInstance(SignatureConfig.Configuration.SignaturePropertyConfig.Type,
                               SignatureConfig.Configuration.SignaturePropertyConfig.Assembly);
        }
    }
}
