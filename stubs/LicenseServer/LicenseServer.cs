// Stand-in for the licence server, the remote ILicenseServerExternal that LicenseServiceHelper
// (BraneDor.Core.Service.License) calls over BasicHttpBinding. It issues no licence: a certificate
// has none registered (an empty list), and every other request is refused with a SOAP fault that
// names what was asked for. Tests host it on 127.0.0.1; run alone, it listens at the LicenseUrl
// setting.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;

namespace BraneDor.Core.Service.License.Server
{
    // Mono hands a FaultException thrown by a service to the client only with the exception details on.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class LicenseServer : ILicenseServerExternal
    {
        public static ServiceHost Start(string url)
        {
            var host = new ServiceHost(new LicenseServer(), new Uri(url));
            host.AddServiceEndpoint(typeof(ILicenseServerExternal), new BasicHttpBinding(BasicHttpSecurityMode.None), "");
            host.Open();
            return host;
        }

        public static void Main()
        {
            var url = ConfigurationManager.AppSettings["LicenseUrl"];
            using (Start(url))
            {
                Console.WriteLine("Licence server stand-in at {0}; Enter stops it.", url);
                Console.ReadLine();
            }
        }

        private static FaultException Refuse(string format, params object[] args)
        {
            return new FaultException(string.Format(format, args));
        }

        public string GetLicense(Dictionary<string, string> paramsDictionary)
        {
            throw Refuse("No licence is issued for the activation code \"{0}\".", paramsDictionary["activationcode"]);
        }

        public string[] GetLicenseByCert(Dictionary<string, string> paramsDictionary)
        {
            return new string[0];
        }

        public void ResendActivationCode(Dictionary<string, string> paramsDictionary)
        {
            throw Refuse("No activation code is registered for {0}.", paramsDictionary["email"]);
        }

        public string UseLicense(Dictionary<string, string> paramsDictionary) { throw Refuse("No licence is in use."); }

        public Dictionary<string, string> GetCertificate(Dictionary<string, string> paramsDictionary) { throw Refuse("No certificate is issued."); }

        public byte[] RegisterLicense(byte[] param) { throw Refuse("No licence is registered."); }

        public byte[] RegisterSlice(byte[] param) { throw Refuse("No slice is registered."); }

        public byte[] RroStart(byte[] param) { throw Refuse("No RRO start is registered."); }

        public byte[] RroSlice(byte[] param) { throw Refuse("No RRO slice is registered."); }

        public void Slice(Dictionary<string, string> paramsDictionary) { throw Refuse("No slice is registered."); }

        public byte[] RegisterStart(byte[] param) { throw Refuse("No start is registered."); }
    }
}
