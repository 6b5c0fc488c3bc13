/*
 * Builds exceptions from error codes: the one-argument constructor takes its text from GetMessage,
 * which has fixed text for twelve codes and falls back to the enum name for the rest, so callers
 * need only pass the code.
 */
using System;

namespace PelleNia
{
    /// <summary>
    /// A failure of the crypto library, with its error code.
    /// </summary>
    public class OblaNoException : Exception
    {
        /// <summary>
        /// Chains to the two-argument constructor so Code is set in one place; for example,
        /// ECE_CACertNotFound has no case and gets the message "ECE_CACertNotFound".
        /// </summary>
        public OblaNoException(OblaNoErrorCode code)
            : this(code, GetMessage(code))
        {
        }

        /// <summary>
        /// The caller's message is used as given, and GetMessage is not consulted.
        /// </summary>
        public OblaNoException(OblaNoErrorCode code, string message)
            : base(message)
        {
            Code = code;
        }

        /// <summary>
        /// The private setter keeps the code fixed once the exception is built, so handlers can
        /// switch on it.
        /// </summary>
        public OblaNoErrorCode Code { get; private set; }

        /// <summary>
        /// The text of the codes the library raises itself; others read as their name.
        /// </summary>
        private static string GetMessage(OblaNoErrorCode code)
        {
            switch (code)
            {
                case OblaNoErrorCode.InvalidArgs:
                    return "Невірні параметри";
                case OblaNoErrorCode.CertSignConformPrivateKeyNotFound:
                    return "Сертифікат підпису, що відповідає особистому ключу, не знайдено";
                case OblaNoErrorCode.ECE_FileFormatInvalid:
                    return "Невірний формат файлу";
                case OblaNoErrorCode.ECE_CertificateNotFound:
                    return "Сертифікат не знайдено";
                case OblaNoErrorCode.ECE_CertificateExpired:
                    return "Термін дії сертифіката закінчився";
                case OblaNoErrorCode.ECE_DataNotSigned:
                    return "Дані не підписані";
                case OblaNoErrorCode.ECE_CannotOpenPrivKey:
                    return "Неможливо відкрити особистий ключ";
                case OblaNoErrorCode.ECE_KeyMediaNotFound:
                    return "Носій ключа не знайдено";
                case OblaNoErrorCode.ECE_PasswordError:
                    return "Невірний пароль";
                case OblaNoErrorCode.ECE_AddFileEntryFailed:
                    return "На носії вже записано ключ";
                case OblaNoErrorCode.ECE_SignatureVerificationFailed:
                    return "Підпис не відповідає даним";
                case OblaNoErrorCode.ECE_NoDataInSpecifiedArgs:
                    return "Дані для перевірки відсутні";
                default:
                    // A value outside the named members, such as (OblaNoErrorCode)5000, also
                    // reaches this branch and reads as its number, "5000".
                    return code.ToString();
            }
        }
    }
}
