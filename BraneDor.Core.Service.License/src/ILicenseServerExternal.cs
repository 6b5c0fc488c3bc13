/*
 * WCF service contract for the remote license server, which LicenseServiceHelper calls through a
 * channel it builds at call time. Operations that take string dictionaries carry named request
 * fields, while the byte-array operations pass opaque payloads both ways.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace BraneDor.Core.Service.License
{
	[ServiceContract]
	public interface ILicenseServerExternal
	{
		/// <summary>
		/// The helper decodes the returned string as base64 to get the license bytes.
		/// </summary>
		[OperationContract]
		string GetLicense(Dictionary<string, string> paramsDictionary);

		[OperationContract]
		string[] GetLicenseByCert(Dictionary<string, string> paramsDictionary);

		[OperationContract]
		void ResendActivationCode(Dictionary<string, string> paramsDictionary);

		[OperationContract]
		string UseLicense(Dictionary<string, string> paramsDictionary);

		[OperationContract]
		Dictionary<string, string> GetCertificate(Dictionary<string, string> paramsDictionary);

		[OperationContract]
		byte[] RegisterLicense(byte[] param);

		[OperationContract]
		byte[] RegisterSlice(byte[] param);

		[OperationContract]
		byte[] RroStart(byte[] param);

		[OperationContract]
		byte[] RroSlice(byte[] param);

		[OperationContract]
		void Slice(Dictionary<string, string> paramsDictionary);

		[OperationContract]
		byte[] RegisterStart(byte[] param);
	}
}
