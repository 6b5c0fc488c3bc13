namespace BraneDor.Core.Service.License.Visual
{
	/// <summary>
	/// The licence configuration of a host that shows the licence window: the splash shown while an
	/// operation runs and the message box for its errors.
	/// </summary>
	public interface ILicenseConfigurationVisual : ILicenseConfiguration
	{
		LicenseConfigurationVisual.ShowSplashDelegate ShowSplash { get; }

		LicenseConfigurationVisual.ShowMessageDelegate ShowMessage { get; }
	}
}
