/*
 * Read-only license settings: server URL, verification callback, directory, file extension and
 * program name.
 */
using BraneDor.Licensing;

namespace BraneDor.Core.Service.License
{
	public interface ILicenseConfiguration
	{
		string LicenseUrl { get; }
		LicenseHelper.VerifyDelegate Verify { get; }
		string LicenseDirectory { get; }
		string LicenseExtension { get; }
		string Program { get; }
	}
}
