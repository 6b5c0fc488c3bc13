/*
 * View model for the license window. It keeps an observable copy of the license list plus the
 * current selection, and runs each user action through LicenseModel behind a wait splash. The add,
 * load, resend and delete actions catch every exception, log it and show its message with
 * CurWindow as parent, so callers only see false. After licenses change, UpdateLicenseInfo
 * rebuilds the list and registers, in the policy repository, every signature or transport policy
 * of the licenses whose hash is not already there.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using BraneDor.Core.Utilities.Properties;
using BraneDor.Licensing;

namespace BraneDor.Core.Service.License.Visual.FormLicense.ViewModel
{
	public class LicenseView
	{
		private readonly LicenseModel _model;
		private LicenseHelper _selectedLicense;

		public LicenseView()
		{
			if (_model == null)
			{
				_model = new LicenseModel();
			}

			// The initial list is a snapshot. It changes only when UpdateLicenseInfo is called
			// with true.
			LicenseInfos = new ObservableCollection<LicenseHelper>(_model.Licenses());
		}

		public ObservableCollection<LicenseHelper> LicenseInfos { get; set; }

		public LicenseHelper SelectedLicense
		{
			get { return _selectedLicense; }
			set
			{
				// With an empty list, the selection is always cleared, whatever value is given.
				if (!LicenseInfos.Any())
				{
					_selectedLicense = null;
					return;
				}

				var index = LicenseInfos.IndexOf(value);

				// A value not in the list, including null, falls back to the first item. For
				// example, setting null with three licenses gives IndexOf = -1, so item 0 is
				// selected.
				_selectedLicense = index >= 0 ? LicenseInfos[index] : LicenseInfos[0];
			}
		}

		/// <summary>
		/// Parent for error messages, typed as object because it is passed straight to ShowMessage.
		/// </summary>
		public object CurWindow { get; set; }
		/// <summary>
		/// Метод загрузки лицензии
		/// </summary>
		/// <param name="activationcode">код активации</param>
		public bool LoadLicense(string activationcode)
		{
			try
			{
				// The splash is disposed when the using block exits, even when an exception is
				// thrown.
				using (LicenseConfigurationVisual.DefaultVisual.ShowSplash(Strings.WaitOperation))
				{
					var res = _model.LoadLicense(activationcode);

					// The list is rebuilt only if the save succeeded. Policies are re-synced
					// either way.
					UpdateLicenseInfo(res);

					return res;
				}
			}
			catch (System.Exception ex)
			{
				Logger.WriteFatalException(ex);
                LicenseConfigurationVisual.DefaultVisual.ShowMessage(ex.Message, Strings.Error, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, CurWindow);
			}
			return false;
		}

		/// <summary>
		/// Метод отправки кода активации
		/// </summary>
		public bool ResendActivationCode(string email)
		{
			try
			{
				using (LicenseConfigurationVisual.DefaultVisual.ShowSplash(Strings.WaitOperation))
				{
					// The license list is left untouched, since a resend changes no stored
					// license.
					return _model.ResendActivationCode(email);
				}
			}
			catch (System.Exception ex)
			{
				Logger.WriteFatalException(ex);
          LicenseConfigurationVisual.DefaultVisual.ShowMessage(ex.Message, Strings.Error, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, CurWindow);
			}
			return false;
		}

		/// <summary>
		/// Метод загрузки лицензии из файла
		/// </summary>
		public bool AddLicense(string filename)
		{
			try
			{
				using (LicenseConfigurationVisual.DefaultVisual.ShowSplash(Strings.WaitOperation))
				{
					var res = _model.AddLicense(filename);
					// Same flow as LoadLicense, but the data comes from a local file.
					UpdateLicenseInfo(res);
					return res;
				}
			}
			catch (System.Exception ex)
			{
				Logger.WriteFatalException(ex);
                LicenseConfigurationVisual.DefaultVisual.ShowMessage(ex.Message, Strings.Error, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, CurWindow);
			}
			return false;
		}

		/// <summary>
		/// Метод загрузки лицензии по файлу сертификата
		/// </summary>
		public bool AddLicenseByCert(string filename)
		{
			try
			{
                using (LicenseConfigurationVisual.DefaultVisual.ShowSplash(Strings.WaitOperation))
				{
                    // The window is passed down so the model's own certificate error message has
                    // the right parent.
                    var res = _model.AddLicenseByCert(filename, CurWindow);
					UpdateLicenseInfo(res);
					return res;
				}
			}
			catch (System.Exception ex)
			{
				Logger.WriteFatalException(ex);
                LicenseConfigurationVisual.DefaultVisual.ShowMessage(ex.Message, Strings.Error, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, CurWindow);
			}
			return false;
		}

		/// <summary>
		///  Метод обновления информации о лицензиях
		/// </summary>
		public void ReloadLicense(bool reload = true)
		{
			// With false, nothing is reloaded and the list is not refreshed.
			if (!reload)
			{
				return;
			}

			_model.ReloadLicense();

			// Always rebuilds the list from the freshly reloaded licenses.
			UpdateLicenseInfo(true);
		}

		/// <summary>
		/// Метод удаления лицензии 
		/// </summary>
		public void DeleteLicense()
		{
			// With no selection there is nothing to delete, and no splash or message is shown.
			if (SelectedLicense == null) return;

			try
			{
				using (LicenseConfigurationVisual.DefaultVisual.ShowSplash(Strings.WaitOperation))
				{
					_model.DeleteLicense(SelectedLicense);

					// Called inside the splash, so the list is rebuilt before the splash closes.
					ReloadLicense();
				}
			}
			catch (System.Exception ex)
			{
				Logger.WriteFatalException(ex);
			    LicenseConfigurationVisual.DefaultVisual.ShowMessage(ex.Message, Strings.Error, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, CurWindow);
			}
		}

		public void Refresh()
		{
			UpdateLicenseInfo(false);
		}

		/// <summary>
		/// валидность срока действия лицензии
		/// </summary>
		public bool IsLicenseValidity(object license)
		{
			try
			{
				// A null or non-license object makes the member access throw, and the catch turns
				// that into false. A license expiring today is already invalid, because the
				// comparison is strictly greater than today.
				return (license as LicenseHelper).ExpirationDate.Date > System.DateTime.Today;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Обновление информации о лицензиях
		/// </summary>
		private void UpdateLicenseInfo(bool res)
		{
			if (res)
			{
				// Cleared and refilled in place rather than replaced, so bindings to the same
				// collection see the change.
				LicenseInfos.Clear();
				foreach (var license in _model.Licenses())
				{
					LicenseInfos.Add(license);
				}
			}

			try
			{
				foreach (var currentLic in _model.Licenses())
				{
					// Computed once per license, before both policy collections are scanned.
					var lst = _model.SignPolicys();

					if (currentLic.SignaturePolitics.SignaturePolicyCollection != null)
					{
						bool Предикат(LicenseSignaturePolicy policy)
						{
							// A policy is new when its hash matches none of the repository's
							// sha256 hashes.
							return lst.All(p => p.Hash != policy.Hash);
						}

						foreach (var signPolicy in currentLic
							.SignaturePolitics
							.SignaturePolicyCollection
							.Where(Предикат))
						{
							_model.AddPolicy(signPolicy.SignaturePolicy);
						}
					}

					if (currentLic.TransportPolitics.SignaturePolicyCollection != null)
					{
						bool Предикат(LicenseSignaturePolicy policy)
						{
							return lst.All(p => p.Hash != policy.Hash);
						}

						foreach (var signPolicy in currentLic
							.TransportPolitics
							.SignaturePolicyCollection
							.Where(Предикат))
						{
							_model.AddPolicy(signPolicy.SignaturePolicy);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Policy sync failures are only logged, never shown, and the list update above is
				// kept.
				Logger.WriteFatalException(ex);
			}
		}
	}
}
