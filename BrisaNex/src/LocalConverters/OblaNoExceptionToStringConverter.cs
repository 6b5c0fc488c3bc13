/*
 * Turns an OblaNoException into a user-facing message by switching on its Code and picking a
 * localized Resources string. The optional method argument names the failing operation and refines
 * the text for some codes; for example, "CheckCertificate" selects certificate-status wording.
 * Codes without a case fall back to the exception's own Message.
 */
using PelleNia;
using BrisaNex.Properties;

namespace BrisaNex.LocalConverters
{
	public static class OblaNoExceptionToStringConverter
	{
		#region Methids

		public static string ToMsgResource(this OblaNoException ex, string method = null)
		{
			// ex must not be null. Calling this extension on a null reference reaches ex.Code and
			// throws NullReferenceException.
			switch (ex.Code)
			{
				case OblaNoErrorCode.ECE_FileFormatInvalid:
					// Without an operation name, only the library's own message is available. With
					// a name, GetCertificateFromBinary gets MSG8 and any other name gets MSG28.
					if (string.IsNullOrWhiteSpace(method))
						return ex.Message;

					switch (method)
					{
						case "GetCertificateFromBinary":
							return Resources.MSG8;
						default:
							return Resources.MSG28;
					}

				case OblaNoErrorCode.ECE_NoServerAddressSpecified:
					return Resources.MSG23;
				case OblaNoErrorCode.ECE_CACertNotFound:
					return Resources.MSG24;
				case OblaNoErrorCode.ECE_NoDataInSpecifiedArgs:
					return Resources.InvalidArgsFile;
				case OblaNoErrorCode.ECE_CertificateVerificationFailed:
					// The method comparison is exact and case-sensitive. A null method falls
					// through to the generic MSG7.
					if (method == "CheckCertificate") return Resources.CerRevoked;
					return Resources.MSG7;
				case OblaNoErrorCode.ECE_CertificateExpired:
					if (method == "CheckCertificate") return Resources.CerExpired;
					return Resources.MSG9;
				case OblaNoErrorCode.ECE_CertificateNotFound:
					return Resources.CerNotFound;
				case OblaNoErrorCode.ECE_CertificateChainVerificationFailed:
					return Resources.CertChainInvalid;
				case OblaNoErrorCode.ECE_NoOCSPServerCertSubjID:
					return Resources.OCSPServerCertNotFound;

				case OblaNoErrorCode.ECE_DataNotSigned:
					return Resources.MSG27;
				// A private key that cannot be opened and missing key media both report the same
				// MSG2 text.
				case OblaNoErrorCode.ECE_CannotOpenPrivKey:
					return Resources.MSG2;
				case OblaNoErrorCode.ECE_KeyMediaNotFound:
					return Resources.MSG2;
				case OblaNoErrorCode.ECE_PasswordError:
					return Resources.MSG3;
				case OblaNoErrorCode.ECE_CRLVerificationFailed:
					if (method == "CheckCertificate") return Resources.CRLVerificationFailed;
					return Resources.MSG8;
				case OblaNoErrorCode.ECE_AddFileEntryFailed:
					// This message is written inline rather than taken from Resources, so it stays
					// in one language whatever the UI culture is.
					if (method == "GeneratePrivateKeyOnDevice") return "На пристрої немає можливості запису додаткового ключа. Скористайтесь видаленням або оберіть інший пристрій";
					else return ex.Message;
				case OblaNoErrorCode.ECE_BadModuleID:
					return Resources.BadModuleID;
				case OblaNoErrorCode.ECE_HTTP_SendError:
					return Resources.HTTP_SendError;
				case OblaNoErrorCode.ECE_HTTP_BadResponce:
					return Resources.HTTP_BadResponce;
				case OblaNoErrorCode.ECE_OCSPCertNotFound:
					return Resources.CertNotFoundByOCSP;
				case OblaNoErrorCode.ECE_OCSPStatusNotOK:
					return Resources.BadStatusByOCSP;
				case OblaNoErrorCode.ECE_NoCRLPresent:
					return Resources.NoValidCRLPresent;

				default:
					return ex.Message;
			}
		}

		#endregion
	}
}
