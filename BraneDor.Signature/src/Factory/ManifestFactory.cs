/*
 * Creates the manifest implementation whose type and assembly are named by the currently selected
 * signature configuration.
 */
namespace BraneDor.Signature.Factory
{
    public class ManifestFactory : BraneDor.Factory.FactoryBase<IManifest>
    {
        public static IManifest NewInstance()
        {
            return NewInstance(SignatureConfig.Configuration.ManifestConfig.Type,
                               SignatureConfig.Configuration.ManifestConfig.Assembly);
        }
    }
}
