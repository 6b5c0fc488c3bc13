/*
 * Declares the contract for a document of the program: opening, saving and closing a file, signing
 * it under a signature policy, checking its signatures, encrypting, protecting and marking it
 * final, with events named around these steps. Signing can run in one call through Sign. It can
 * also be split in two for a client that holds the key: SignBefore hands out the data to sign, and
 * SignAfter takes back the client's signature together with the values SignBefore returned. The
 * three delegates these members use are declared at the end.
 */
using System;
using BraneDor.Crypto;
using System.Collections.Generic;
using BraneDor.SignaturePolicy;
using System.IO;
using BraneDor.Signature;
using BraneDor.Licensing;
using BraneDor.Certificate;
using BraneDor.Encription;

namespace BraneDor.Document
{
    public interface IDocument
    {
        /// <summary>
        /// SignaturePolicyEventHandler, declared at the end, passes a SignaturePolicyEventArgs. The
        /// pair is named for before and after a change made through SignaturePolicy.
        /// </summary>
        event SignaturePolicyEventHandler SignaturePolicyChanging;
        event SignaturePolicyEventHandler SignaturePolicyChanged;

        /// <summary>
        /// Signing, Signed, Unsigning and Unsigned share SignatureEventHandler, whose arguments are
        /// SignatureEventArgs.
        /// </summary>
        event SignatureEventHandler Signing;
        event SignatureEventHandler Signed;
        event SignatureEventHandler Unsigning;
        event SignatureEventHandler Unsigned;

        event SignatureEventHandler SignatureValidating;
        event SignatureEventHandler SignatureValidated;

        /// <summary>
        /// Document-wide steps use DocumentEventHandler; Saved is the only one here with no
        /// matching before-event.
        /// </summary>
        event DocumentEventHandler Validating;
        event DocumentEventHandler Validated;

        event DocumentEventHandler Finalized;
        event DocumentEventHandler Unfinalized;

        event DocumentEventHandler Encrypting;
        event DocumentEventHandler Encrypted;

        event DocumentEventHandler Unencrypting;
        event DocumentEventHandler Unencrypted;

        event DocumentEventHandler Opened;
        event DocumentEventHandler Closed;

        event DocumentEventHandler Saved;

        int CurrentSignatureVersion
        {
            get;
        }

        Enum.EDocumentType DocumentType
        {
            get;
        }

        FileInfo File
        {
            get;
        }

        /// <summary>
        /// These flags have setters, so callers as well as implementers may change them.
        /// IsProtected, LegalStatus and the mode flags below are read-only.
        /// </summary>
        bool IsOpened
        {
            get;
            set;
        }

        bool IsInvalidFormat
        {
            get;
            set;
        }

        bool IsModified
        {
            get;
            set;
        }

        bool IsFinal
        {
            get;
            set;
        }

        bool IsEncryption
        {
            get;
            set;
        }

        /// <summary>
        /// Despite the Is prefix this returns an EProtectStatus. Its aliases such as Passed and
        /// NeedPassword share values with Protect and UserProtect, so a switch cannot tell an alias
        /// from its base name.
        /// </summary>
        Enum.EProtectStatus IsProtected
        {
            get;
        }

        bool IsPacketMode
        {
            get;
        }

        bool IsDirectorMode
        {
            get;
        }

        /// <summary>
        /// In EDocumentLegalStatus, None, Default and NoLegal equal Unknown, and Fail and Illegal
        /// equal Invalid, so comparing against either name gives the same result.
        /// </summary>
        Enum.EDocumentLegalStatus LegalStatus
        {
            get;
        }

        ISignaturePolicy SignaturePolicy
        {
            get;
            set;
        }

        /// <summary>
        /// Exposed only as IEnumerable, so the contract offers no way to add a signature through
        /// it. Removal goes through RemoveSignature or ClearSignatureCollection.
        /// </summary>
        System.Collections.Generic.IEnumerable<Signature.ISignature> SignatureCollection
        {
            get;
        }

        object Parent
        {
            get;
        }

        void Close();

        void Open(string fileName = "");

        void Save();

        /// <summary>
        /// Unlike Save, SaveAs reports a bool result.
        /// </summary>
        bool SaveAs();

        /// <summary>
        /// Both flags default to false when omitted.
        /// </summary>
        IDocument NewInstance(object value, bool paralel = false, bool withOutCryptoService = false);

        //сертификат для данной библиотеки
        Certificate.ICertificateInfo GetCertificate(Crypto.ICryptoKeyParameters cryptoParams);

        /// <summary>
        /// Returns an ICertificateInfo rather than a bool, so a matching certificate for the given
        /// usage type comes back to the caller.
        /// </summary>
        Certificate.ICertificateInfo IsCertificatePresent(Crypto.ICryptoKeyParameters cryptoParams, Certificate.Enum.ECertUsageTypes usageType);

        void LoadCertificate(Crypto.ICryptoKeyParameters cryptoParams, byte[] rawData);

        void LoadCertificateCMP(Crypto.ICryptoKeyParameters cryptoParams);

        /// <summary>
        /// licenseIndex is passed by ref, so the implementation may change the caller's value.
        /// Every parameter after clearLabel is optional, and paralel defaults to false.
        /// </summary>
        bool Sign(Crypto.ICryptoKeyParameters keyParameters, ISigner signer, ICommitment commitment, ref int licenseIndex, bool clearLabel, byte[] backGroundImage = null, string comment = null, ReceiveGoodLicenseDelegate goodLicense = null, bool paralel = false);

        /// <summary>метод предназанчен для того, чтобы можно было осуществлять подпись клиентом
        /// </summary>
        /// <param name="signXml">подпись в виде computersystem xmlBase64элемента, которая была получена библиотекой на стороне клиента у токена, карточки и т.п.</param>
        /// <param name="xmlToSign">данные, которые были получены методом SignBefore</param>
        /// <param name="hash">данные, которые были получены методом SignBefore</param>
        /// <param name="signatureData">данные, которые были получены методом SignBefore</param>
        /// <returns>не ноль в случае не успешного завершения</returns>
        long SignAfter(string signXml, string xmlToSign, byte[] hash, byte[] signatureData, VerifyLicenseDelegate verifyLicense, out DateTime signDate);

        /// <summary>
        /// Same as the SignAfter above, also taking a backGroundImage, as the matching SignBefore
        /// overloads do.
        /// </summary>
        long SignAfter(string signXml, string xmlToSign, byte[] hash, byte[] signatureData, byte[] backGroundImage, VerifyLicenseDelegate verifyLicense, out DateTime signDate);

        /// <summary>Метод предназначен для того, чтобы можно было осуществлять подпись клиентом
        /// </summary>
        /// <param name="certificate">Сертификат подписывающия</param>
        /// <param name="signerIndex">Индекс подписывающего</param>
        /// <param name="commitmentIndex">Индекс обязательсвтва</param>
        /// <param name="comment">Комментарий</param>
        /// <param name="xmlToSign">данные, которые требуется подписать у внешнего объекта</param>
        /// <param name="signXml">данные, которые требуется помнить до наложения подписи на сервере</param>
        /// <param name="hash">хэш подписываемого</param>
        void SignBefore(byte[] certificate, int signerIndex, int commitmentIndex, string comment, Signature.ISignatureParameters signatureParameters, out string xmlToSign, out string signXml, out byte[] hash, out DateTime signDate);

        /// <summary>
        /// Overload of the SignBefore above that names the signer and commitment by string instead
        /// of by index.
        /// </summary>
        void SignBefore(byte[] certificate, string signerString, string commitmentString, string comment, Signature.ISignatureParameters signatureParameters, out string xmlToSign, out string signXml, out byte[] hash, out DateTime signDate);

        /// <summary>
        /// Index-based overload that adds clearLabel and backGroundImage, the same options Sign
        /// takes.
        /// </summary>
        void SignBefore(byte[] certificate, int signerIndex, int commitmentIndex, string comment, Signature.ISignatureParameters signatureParameters, bool clearLabel, byte[] backGroundImage, out string xmlToSign, out string signXml, out byte[] hash, out DateTime signDate);

        /// <summary>
        /// String-based overload with clearLabel and backGroundImage.
        /// </summary>
        void SignBefore(byte[] certificate, string signerString, string commitmentString, string comment, Signature.ISignatureParameters signatureParameters, bool clearLabel, byte[] backGroundImage, out string xmlToSign, out string signXml, out byte[] hash, out DateTime signDate);

        /// <summary>
        /// Takes the same key, signer and commitment as Sign. Because it is an out parameter,
        /// signerCount is always assigned when the call returns normally.
        /// </summary>
        bool IsSignable(Crypto.ICryptoKeyParameters keyParameters, ISigner signer, ICommitment commitment, bool ignoreRelation, out int signerCount);

        /// <summary>
        /// Returns a DocumentVerifyResult; the overload below also takes an ISigner.
        /// </summary>
        DocumentVerifyResult Validate();

        DocumentVerifyResult Validate(ISigner signer);

        ISignature GetSignature(ISigner value);

        void RemoveSignature(ISigner value, GetCryptoKeyParameters keyParameters, string certificateSerial);

        /// <summary>
        /// Returns an Encryption, the type Decrypt takes back together with a key device and an
        /// output file. privacy is a Crypto.Enum.EPrivacy value.
        /// </summary>
        Encryption Encrypt(FileInfo value, Crypto.ICryptoKeyParameters device, IEnumerable<Certificate.ICertificateInfo> recieverCertificates, Crypto.Enum.EPrivacy privacy);

        void Decrypt(Encryption value, Crypto.ICryptoKeyParameters device, FileInfo outFile);

        /// <summary>
        /// Returns an Encryption without taking a file, unlike Encrypt.
        /// </summary>
        Encryption GetEncryption();

        void ClearSignatureCollection();

        /// <summary>
        /// Takes the wanted state as a bool, so one call both sets and clears finality. IsFinal
        /// also has its own setter.
        /// </summary>
        void MarkAsFinal(bool final);

        /// <summary>
        /// Read-only flag beside Protect and UnProtect, which report their outcome as bool.
        /// </summary>
        bool IsProtectable { get; }

        bool Protect();

        bool UnProtect();

        void AppendChanges();

        /// <summary>
        /// AddWaterMark takes the text, while DeleteWaterMark takes no argument.
        /// </summary>
        void AddWaterMark(string text);

        void DeleteWaterMark();
    }

    /// <summary>
    /// Delegate types used by the events and signing members above.
    /// </summary>
    public delegate void SignatureEventHandler(object sender, SignatureEventArgs e);
    public delegate void SignaturePolicyEventHandler(object sender, SignaturePolicyEventArgs e);
    /// <summary>
    /// SignAfter takes this callback with a certificate and a time stamp; like SignAfter itself, it
    /// returns a long.
    /// </summary>
    public delegate long VerifyLicenseDelegate(Certificate.ICertificateInfo certificate, Crypto.TimeStamp stamp);
}
