/*
 * Client-side operations on the license server: loading licenses by activation code or certificate
 * fields, resending codes, and byte-payload exchanges that return the server's raw replies.
 */
using System.Collections.Generic;

namespace BraneDor.Core.Service.License
{
	public interface ILicenseServiceHelper
	{
		byte[] LoadLicense(string activationcode);
		byte[][] LoadLicenseByCert(string serial, string drfo, string edrpou);
		void ResendActivationCode(string email);
		Dictionary<string, string> GetCertificate(Dictionary<string, string> dictionary);
		byte[] UseLicense(byte[] param);
		byte[] Slice(byte[] param);
		byte[] RroStart(byte[] param);
		byte[] RroSlice(byte[] param);
		byte[] UseStart(byte[] param);
	}
}
