/*
 * Settings UI for one crypto service configuration; ShowSettings returns a bool.
 */
using BraneDor.Configuration;
using BraneDor.Crypto.Configuration;

namespace BraneDor.Crypto
{
    public interface ICryptoServiceSettingsUI
    {
        bool ShowSettings(CryptoServiceElement configuration);
    }
}
