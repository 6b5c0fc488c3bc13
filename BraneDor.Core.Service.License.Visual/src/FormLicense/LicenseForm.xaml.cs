/*
 * Code-behind for the license window, which lists licenses and lets the user add one from a
 * license file or a certificate, load one by activation code, request that code again by email,
 * refresh the list and delete the selected entry. Each handler only gathers input, through a file
 * dialog or the injected modal text prompt, and passes it to Model. Model does the actual work and
 * shows its own error messages. Rows of licenses that are no longer valid are highlighted as the
 * grid loads them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BraneDor.Core.Service.License.Visual.FormLicense.ViewModel;
using BraneDor.Core.Service.License.Visual.ReadStringParam;
using BraneDor.Core.Utilities.Properties;
using Microsoft.Win32;
using MessageBoxImage = System.Windows.Forms.MessageBoxIcon;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxDefaultButton = System.Windows.Forms.MessageBoxDefaultButton;
using Res = BraneDor.Core.Service.License.Properties.BraneDor_Core_Visual_Res;

namespace BraneDor.Core.Service.License.Visual.FormLicense
{
	/// <summary>
	///  Форма управление лицензиями
	/// </summary>
	internal partial class LicenseForm : Window
	{
		/// <summary>
		/// Shows a window modally and returns a WinForms dialog result. It is supplied by whoever
		/// constructs the form and is used by both text-prompt loops below.
		/// </summary>
		private readonly LicenseConfigurationVisual.ShowModalDelegate _showModal;

		public LicenseForm(bool politicsVisibility, LicenseConfigurationVisual.ShowModalDelegate showModal)
		{
			_showModal = showModal;
			InitializeComponent();

			// Hidden, unlike Collapsed, keeps the column's layout space when policies are not
			// shown.
			LicenseColumn.Visibility = politicsVisibility ? Visibility.Visible : Visibility.Hidden;

			// Set before any Model call so that error messages raised by Model use this window as
			// their parent.
			Model.CurWindow = this;

			// The list is reloaded before selection is set. With no licenses, SelectedLicense is
			// left unset.
			Model.ReloadLicense();
			if (Model.LicenseInfos.Any())
			{
				Model.SelectedLicense = Model.LicenseInfos[0];
			}

			// добавление отступов в кнопки
			BtnAddLicense.Content = string.Format(" {0} ", BtnAddLicense.Content);
			BtnActivateLicense.Content = string.Format(" {0} ", BtnActivateLicense.Content);
			BtnResendActivationCode.Content = string.Format(" {0} ", BtnResendActivationCode.Content);
			BtnRefresh.Content = string.Format(" {0} ", BtnRefresh.Content);

			// поместить фокус на кнопку обновления, чтобы отобразился текст в подсказке
			BtnRefresh.Focus();
		}

		private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private void License_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// DragMove throws when the left button is not actually down, so any exception is
				// discarded and the click is simply ignored.
				DragMove();
			}
// ReSharper disable EmptyGeneralCatchClause
			catch (Exception)
// ReSharper restore EmptyGeneralCatchClause
			{
			}
		}

		private void AddLicense_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new OpenFileDialog {DefaultExt = ".lic", Filter = "License files|*.lic|All files|*.*"};

			var result = dlg.ShowDialog();
			// ShowDialog returns a nullable bool, so a cancel (false) or null result adds nothing.
			if (result == true)
			{
				Model.AddLicense(dlg.FileName);
			}
		}

		private void AddLicenseByCert_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new OpenFileDialog {DefaultExt = ".cer", Filter = "Certificate files|*.cer;*.crt|All files|*.*"};

			var result = dlg.ShowDialog();
			if (result == true)
			{
                // The certificate file is handed over as is. Model reports a file that is not a
                // certificate.
                Model.AddLicenseByCert(dlg.FileName);
			}
		}

		private void LoadLicense_Click(object sender, RoutedEventArgs e)
		{
			ReadStringParam.ReadStringParam param;
			// The prompt is shown again after every empty entry, so the loop ends only on a
			// non-empty code or when the dialog is dismissed.
			while (true)
			{
				param = new ReadStringParam.ReadStringParam
				{
					Owner = this,
					Model = { LabelValue = Res.EnterCode }
				};

				var rezult = _showModal(param);

				// Any result other than OK, such as Cancel, leaves without a message.
				if (rezult != System.Windows.Forms.DialogResult.OK)
					return;

				if (!param.Model.StringValue.IsNullOrEmpty())
					break;
                // The prompt text itself is reused as the error text, with the window as parent.
                LicenseConfigurationVisual.DefaultVisual.ShowMessage.Invoke(Res.EnterCode, Strings.Error, MessageBoxImage.Exclamation, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, this);
			}

			// The boolean result is ignored, because Model already shows errors and refreshes the
			// list on success.
			Model.LoadLicense(param.Model.StringValue);
		}

		private void ResendActivationCode_Click(object sender, RoutedEventArgs e)
		{
			ReadStringParam.ReadStringParam param;
			// The same retry pattern as the activation-code loop, asking for an email address
			// instead.
			while (true)
			{
				param = new ReadStringParam.ReadStringParam
				{
					Owner = this,
					Model = {LabelValue = Res.EnterEmail}
				};

				var rezult = _showModal(param);

				if (rezult != System.Windows.Forms.DialogResult.OK)
					return;

				if (!param.Model.StringValue.IsNullOrEmpty())
					break;

                LicenseConfigurationVisual.DefaultVisual.ShowMessage.Invoke(Res.EnterEmail, Strings.Error, MessageBoxImage.Exclamation, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, this);
			}

			// Only requests a new code. The license list is not refreshed here.
			Model.ResendActivationCode(param.Model.StringValue);
		}

		private void BtnRefresh_Click(object sender, RoutedEventArgs e)
		{
				// Re-syncs policies from the current licenses without rebuilding the license list.
				Model.Refresh();
		}

		private void DelLicense_Click(object sender, RoutedEventArgs e)
		{
			// No selection check is made here; Model does nothing when nothing is selected.
			Model.DeleteLicense();
		}

		private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			// A row is valid only if its item is a license whose expiration date is after today.
			// Any other item counts as not valid.
			if (Model.IsLicenseValidity(e.Row.Item))
			{
				e.Row.Background = new SolidColorBrush(Colors.Transparent);
				e.Row.ToolTip = null;
			}
			else
			{
				// An opaque ARGB color marks rows that failed the validity check, and the tooltip
				// explains why.
				e.Row.Background = new SolidColorBrush(Color.FromArgb(255, 241, 138, 36));
				e.Row.ToolTip = Strings.LicenseExpired;
			}
		}
	}
}
