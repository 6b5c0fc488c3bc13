/*
 * Maps a FileState to the status text shown for a file, reading each text from resources. Several
 * states share one text: both failed decryption outcomes give NotDecrypted, both failed signing
 * outcomes give NotSigned, both failed checks give NotChecked, and OperationFailed and
 * OperationCompletedWithWarning both give NotGettingHash. NotSetOperation and any unlisted state
 * give empty text, and writing back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrisaNex.Properties;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using BrisaNex.ViewsHelpers.Converters;

namespace BrisaNex.LocalConverters
{
    public class FileStateToTextConverter : BaseConverter, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var res = string.Empty;
            if (value != null)
            {
                // The direct cast needs a boxed FileState; any other non-null object throws
                // InvalidCastException instead of giving empty text.
                switch ((FileState)value)
                {
                    case FileState.EncryptedWithSign:
                        res = Resources.EncryptedWithSign;
                        break;
                    // Decrypted and DecryptedUnchecked both read the NotEncrypted resource, so
                    // these two states look the same in the view.
                    case FileState.Decrypted:
                        res = Resources.NotEncrypted;
                        break;
                    case FileState.Encrypted:
                        res = Resources.Encrypted;
                        break;
                    case FileState.DecryptedUnchecked:
                        res = Resources.NotEncrypted;
                        break;
                    case FileState.DecryptedIncorrect:
                        res = Resources.NotDecrypted;
                        break;
                    case FileState.DecryptedCorrect:
                        res = Resources.Decrypted;
                        break;
                    // A decryption that failed on the public key is shown with the same text as
                    // any other failed decryption.
                    case FileState.DecryptionIncorrectPublicKey:
                        res = Resources.NotDecrypted;
                        break;
                    case FileState.NotSetOperation:
                        res = string.Empty;
                        break;
                    case FileState.Signed:
                        res = Resources.Signed;
                        break;
                    case FileState.SignedNotCorrect:
                        res = Resources.NotSigned;
                        break;
                    case FileState.SignedCrlNotDownloaded:
                        res = Resources.NotSigned;
                        break;
                    case FileState.CheckedSignature:
                        res = Resources.Checked;
                        break;
                    case FileState.CheckedSignatureNotCorrect:
                        res = Resources.NotChecked;
                        break;
                    case FileState.CheckedSignatureCrlNotDownloaded:
                        res = Resources.NotChecked;
                        break;
                    case FileState.Working:
                        res = Resources.InProgress;
                        break;
                    // OperationSucceeded reads the GettingHash resource, so the succeeded and
                    // failed outcomes are shown as texts about getting a hash.
                    case FileState.OperationSucceeded:
                        res = Resources.GettingHash;
                        break;
                    case FileState.OperationFailed:
                        res = Resources.NotGettingHash;
                        break;
                    case FileState.OperationCompletedWithWarning:
                        res = Resources.NotGettingHash;
                        break;
                }
            }

            return res;
        }

        /// <summary>
        /// UnsetValue means a two-way binding writes nothing back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
