namespace PelleNia
{
    /// <summary>
    /// Error codes of the crypto library. The ECE_ names are the ones the program maps to its
    /// messages; 4129 (ECE_NoDataInSpecifiedArgs) is a detached signature checked without its data.
    /// </summary>
    public enum OblaNoErrorCode
    {
        InvalidArgs = 4097,
        CertSignConformPrivateKeyNotFound = 4098,
        ECE_FileFormatInvalid = 4099,
        ECE_NoServerAddressSpecified = 4100,
        ECE_CACertNotFound = 4101,
        ECE_CertificateVerificationFailed = 4102,
        ECE_CertificateExpired = 4103,
        ECE_CertificateNotFound = 4104,
        ECE_CertificateChainVerificationFailed = 4105,
        ECE_NoOCSPServerCertSubjID = 4106,
        ECE_DataNotSigned = 4107,
        ECE_CannotOpenPrivKey = 4108,
        ECE_KeyMediaNotFound = 4109,
        ECE_PasswordError = 4110,
        ECE_CRLVerificationFailed = 4111,
        ECE_AddFileEntryFailed = 4112,
        ECE_BadModuleID = 4113,
        ECE_HTTP_SendError = 4114,
        ECE_HTTP_BadResponce = 4115,
        ECE_OCSPCertNotFound = 4116,
        ECE_OCSPStatusNotOK = 4117,
        ECE_NoCRLPresent = 4118,
        ECE_SignatureVerificationFailed = 4119,
        ECE_NoDataInSpecifiedArgs = 4129,
    }
}
