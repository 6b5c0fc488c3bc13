/*
 * Thin layer over the licensing library for the license window. License file bytes, certificate
 * data and activation data fetched from the license service all end up in the static
 * LicenseManager. Signature policies are kept in a repository that is created on first use. Apart
 * from AddLicenseByCert, which reports an unreadable certificate itself, exceptions from file
 * reading or the service pass up to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BraneDor.Certificate.Factory;
using BraneDor.Licensing;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicyStorage;

namespace BraneDor.Core.Service.License.Visual.FormLicense
{
	internal sealed class LicenseModel
	{
		private readonly ILicenseServiceHelper _helper;
		private SignaturePolicyRepository _signaturePolicyRepository;

		internal LicenseModel()
		{
			// The service helper is bound to the configured license URL once per model instance.
			_helper = new LicenseServiceHelper(LicenseConfiguration.Default.LicenseUrl);
		}

		private SignaturePolicyRepository SignaturePolicyRepository
		{
			// The repository is created on first access and then reused for both adding and
			// listing policies.
			get { return _signaturePolicyRepository ?? (_signaturePolicyRepository = new SignaturePolicyRepository()); }
		}

		internal List<LicenseHelper> Licenses()
		{
			return LicenseManager.License;
		}

		internal void AddPolicy(ISignaturePolicy policy)
		{
			SignaturePolicyRepository.Add(policy);
		}

		internal IEnumerable<SignPolicyInfo> SignPolicys()
		{
			// Null entries are skipped, and each policy is paired with its sha256 hash. ToList
			// materializes the result, so later repository additions do not change it.
			return SignaturePolicyRepository
				.Where(p => (p != null))
				.Select(sp => new SignPolicyInfo
				{
					Hash = LicenseHelper.GetHash(sp, "sha256"),
					Policy = sp
				}).ToList();
		}

		public bool AddLicense(string filename)
		{
			var data = System.IO.File.ReadAllBytes(filename);
			// Reads the whole file and hands the raw bytes to LicenseManager. The result is
			// whatever the save reports.
			return LicenseManager.SaveLicense(data, true);
		}

        public bool AddLicenseByCert(string filename, object curWindow = null)
        {
            var data = System.IO.File.ReadAllBytes(filename);

            BraneDor.Certificate.ICertificateInfo certInfo;
            try
		{
				// Any parse failure shows the exception text under a "not a certificate" message,
				// parented to curWindow, and returns false.
				certInfo = CertificateFactory.NewInstance(data);
            }
            catch (Exception ex)
            {
                LicenseConfigurationVisual.DefaultVisual.ShowMessage.Invoke(BraneDor.Core.Utilities.Properties.Strings.NotCertificate + System.Environment.NewLine + ex.Message, BraneDor.Core.Utilities.Properties.Strings.Error, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxDefaultButton.Button1, curWindow);
                return false;
            }

            // Only the serial number and two identification codes from the certificate are passed
            // on. Once parsing succeeds the method returns true.
            LicenseManager.LoadLicense(certInfo.Serial, certInfo.DrfoCode, certInfo.EdrpouCode);
            return true;
        }

		public bool DeleteLicense(LicenseHelper license)
		{
			return LicenseManager.DeleteLicense(license);
		}

		public bool ResendActivationCode(string email)
		{
			_helper.ResendActivationCode(email);
			// Returns true whenever the service call does not throw.
			return true;
		}

		public bool LoadLicense(string activationcode)
		{
			var licenseData = _helper.LoadLicense(activationcode);
			// Activation data fetched from the service is saved exactly as a license file's bytes
			// would be.
			return LicenseManager.SaveLicense(licenseData, true);
		}

		public void ReloadLicense()
		{
			LicenseManager.ReloadLicense();
		}
	}

	public class SignPolicyInfo
	{
		public string Hash { get; set; }

		public ISignaturePolicy Policy { get; set; }
	}
}
