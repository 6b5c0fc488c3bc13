namespace BraneDor.Crypto.Configuration
{
    /// <summary>
    /// The proxy of the "Settings" section, handed to a provider before it is initialized.
    /// </summary>
    public class ProxySettings
    {
        public ProxySettings(SettingsSection settings)
        {
            UseProxy = settings.UseProxy;
            Address = settings.Address;
            Port = settings.Port;
            User = settings.User;
            Password = settings.Password;
        }

        public bool UseProxy { get; private set; }

        public string Address { get; private set; }

        public int Port { get; private set; }

        public string User { get; private set; }

        public string Password { get; private set; }
    }
}
