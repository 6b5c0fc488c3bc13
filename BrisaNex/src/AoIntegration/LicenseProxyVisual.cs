/*
 * Fills in the licensing base class's settings and window hooks. A nested Settings object, passed
 * to the base constructor, answers each setting from the application configuration or a fixed
 * value. Its Verify delegate sends licence-file checks to one CryptoCoreService. ShowSplash hands
 * out a Splash window that stays on screen until it is disposed.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using BraneDor.Core.Service.License;
using BraneDor.Core.Service.License.Visual;
using BraneDor.Crypto;
using BraneDor.Licensing;

namespace BrisaNex.AoIntegration
{
    /// <summary>
    /// BrisaNex's licensing: BraneDor.Core.Service.License.Visual's LicenseConfigurationVisual over
    /// the program's settings (LicenseUrl: the licence server; LicenseDirectory: the licence
    /// folder, else BrisaNex/Licenses under the local application data), the licence files checked
    /// by the crypto provider's VerifyInternal, and the licence window.
    /// </summary>
    public class LicenseProxyVisual : LicenseConfigurationVisual
    {
        public LicenseProxyVisual() : base(new Settings())
        {
        }

        public Window GetLicenseForm()
        {
            // ShowDialog returns a nullable bool, so only true becomes OK; a window closed any
            // other way (false or null) counts as Cancel.
            return GetLicenseForm(true, window => window.ShowDialog() == true ? DialogResult.OK : DialogResult.Cancel);
        }

        private class Settings : ILicenseConfigurationVisual
        {
            /// <summary>
            /// There is one service per Settings object, and Verify hands out VerifyInternal bound
            /// to this instance.
            /// </summary>
            private readonly CryptoCoreService _crypto = new CryptoCoreService();

            public string LicenseUrl
            {
                get { return ConfigurationManager.AppSettings["LicenseUrl"]; }
            }

            public LicenseHelper.VerifyDelegate Verify
            {
                get { return _crypto.VerifyInternal; }
            }

            public string LicenseDirectory
            {
                get
                {
                    // CreateDirectory makes the folder if it is missing and leaves an existing one
                    // as it is, so every read gives an existing folder's full path. Only a missing
                    // configuration key falls back to the default folder; an empty value is passed
                    // on as it is.
                    return Directory.CreateDirectory(ConfigurationManager.AppSettings["LicenseDirectory"]
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrisaNex", "Licenses")).FullName;
                }
            }

            public string LicenseExtension
            {
                get { return ".lic"; }
            }

            public string Program
            {
                get { return "BrisaNex"; }
            }

            public ShowSplashDelegate ShowSplash
            {
                get { return text => new Splash(text); }
            }

            public ShowMessageDelegate ShowMessage
            {
                // The parent argument is dropped, and the rest are passed in MessageBox.Show's
                // order: buttons before icon.
                get { return (text, caption, icon, buttons, defaultButton, parent) => System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon, defaultButton); }
            }
        }

        /// <summary>
        /// A small window with the text while an operation runs.
        /// </summary>
        private class Splash : IDisposable
        {
            private readonly Window _window;

            public Splash(string text)
            {
                // SizeToContent fits the window to the text, and Topmost keeps it above other
                // windows while the operation runs.
                _window = new Window { Content = text, SizeToContent = SizeToContent.WidthAndHeight, WindowStyle = WindowStyle.ToolWindow, Topmost = true };
                _window.Show();
            }

            public void Dispose()
            {
                _window.Close();
            }
        }
    }
}
