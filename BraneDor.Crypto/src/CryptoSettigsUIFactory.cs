/*
 * Factory for ICryptoServiceSettingsUI that adds nothing to FactoryBase.
 */
using BraneDor.Crypto;
using BraneDor.Factory;

namespace BraneDor.Crypto
{
    public class CryptoSettigsUIFactory : FactoryBase<ICryptoServiceSettingsUI>
    {
    }
}
