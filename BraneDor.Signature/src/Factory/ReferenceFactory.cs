/*
 * Creates the reference implementation named by the currently selected signature configuration,
 * which SignatureFactory.SetSignature can switch.
 */
namespace BraneDor.Signature.Factory
{
    public class ReferenceFactory : BraneDor.Factory.FactoryBase<IReference>
    {
        public static IReference NewInstance()
        {
            return NewInstance(SignatureConfig.Configuration.ReferenceConfig.Type,
                               SignatureConfig.Configuration.ReferenceConfig.Assembly);
        }
    }
}
