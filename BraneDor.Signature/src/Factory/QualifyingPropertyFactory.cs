/*
 * Creates the qualifying-property implementation named by the currently selected signature
 * configuration, so SignatureFactory.SetSignature changes which type it builds.
 */
namespace BraneDor.Signature.Factory
{
    public class QualifyingPropertyFactory : BraneDor.Factory.FactoryBase<IQualifyingProperty>
    {
        public static IQualifyingProperty NewInstance()
        {
            return NewInstance(SignatureConfig.Configuration.QualifyingPropertyConfig.Type,
                               SignatureConfig.Configuration.QualifyingPropertyConfig.Assembly);
        }
    }
}
