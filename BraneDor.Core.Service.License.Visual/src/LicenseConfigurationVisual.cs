/*
 * Holds the visual configuration: a static ILicenseConfigurationVisual used for messages and
 * splashes throughout the license window, a factory for that window, and delegate types for
 * splash, modal and message callbacks.
 */
using System;
using System.Windows;
using BraneDor.Core.Service.License.Visual.FormLicense;

namespace BraneDor.Core.Service.License.Visual
{
	public class LicenseConfigurationVisual : LicenseConfiguration
	{
		#region Свойства

		public static ILicenseConfigurationVisual DefaultVisual { get; set; }
		#endregion

		public LicenseConfigurationVisual(ILicenseConfigurationVisual licenseConfigurationVisual)
			: base(licenseConfigurationVisual)
		{
			// Static and overwritten by every construction, so the most recently created
			// configuration serves all windows.
			DefaultVisual = licenseConfigurationVisual;
		}

		protected Window GetLicenseForm(bool politicsVisibility, ShowModalDelegate showModal)
		{
			return new LicenseForm(politicsVisibility, showModal);
		}

		/// <summary>
		/// The returned object closes the splash when disposed, which is how the using blocks in
		/// LicenseView work.
		/// </summary>
		public delegate IDisposable ShowSplashDelegate(string text);

		public delegate System.Windows.Forms.DialogResult ShowModalDelegate(Window window);

        public delegate System.Windows.Forms.DialogResult ShowMessageDelegate(string text, string caption,
            System.Windows.Forms.MessageBoxIcon icon,
            System.Windows.Forms.MessageBoxButtons mbButtons,
            System.Windows.Forms.MessageBoxDefaultButton defaultButton, object parent);
    }
}
