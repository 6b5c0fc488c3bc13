/*
 * Names the placeholders a signature label template can fill from the commitment, the signer's
 * group, the signer's certificate, the signature time and a comment. Each of the eighteen primary
 * members carries a Ukrainian display name from DataAnnotations, and the alias members after them
 * reuse those values.
 */
using System.ComponentModel.DataAnnotations;

namespace BraneDor.SignaturePolicy
{
    public enum SignatureLabelReplace
    {
        /// <summary>
        /// Implicit numbering starts here at 0 and rises by one per member, so CertificateOrgUnit
        /// ends at 17.
        /// </summary>
        [Display(Name = "Назва зобов'язання")]
        CommitmentText,
        [Display(Name = "Опис зобов'язання")]
        CommitmentSemantic,
        [Display(Name = "Електронна адреса")]
        CommitmentEmail,
        [Display(Name = "Група підписанта")]
        SignerGroupName,
        [Display(Name = "Підписувач")]
        CertificateCommonName,
        [Display(Name = "Підприємство")]
        CertificateOrgName,
        [Display(Name = "Код ДРФО")]
        CertificateDrfoCode,
        [Display(Name = "Код ЕДРПОУ")]
        CertificateEdrpouCode,
        [Display(Name = "№ сертифіката")]
        CertificateSerial,
        [Display(Name = "Дата та час підпису")]
        CertificateTimeStamp,
        [Display(Name = "Адреса підписувача")]
        CertificateAddress,
        [Display(Name = "Назва видавця сертифіката")]
        CertificateIssuerCommonName,
        [Display(Name = "Телефон підписувача")]
        CertificatePhone,
        [Display(Name = "Коментар")]
        Comment,
        [Display(Name = "Посада")]
        CertificateTitle,
        [Display(Name = "Дата підпису")]
        CertificateTimeStampDate,
        [Display(Name = "Підписант (формат 1)")]
        CertificateCommonNameFormat1,
        [Display(Name = "Підрозділ")]
        CertificateOrgUnit,

        /// <summary>
        /// The tokens of DocumentCore.FillTemplate and of the PDF and storage templates, each
        /// naming one of the placeholders above.
        /// </summary>
        CommitmentName = CommitmentText,
        /// <summary>
        /// Each alias takes the value of the member it names, so GroupName equals SignerGroupName,
        /// which is 3. Turning such a value back into text may give either name, while parsing
        /// accepts every name. The alias fields carry no Display attribute of their own.
        /// </summary>
        GroupName = SignerGroupName,
        CommonName = CertificateCommonName,
        /// <summary>
        /// CommonName and SignerCertificatePublicKeyAlias both resolve to 4, the same value as
        /// CertificateCommonName.
        /// </summary>
        SignerCertificatePublicKeyAlias = CertificateCommonName,
        OrgName = CertificateOrgName,
        OrgUnitName = CertificateOrgUnit,
        Drfo = CertificateDrfoCode,
        CertificateDrfo = CertificateDrfoCode,
        Edrpou = CertificateEdrpouCode,
        CertificateEdrpou = CertificateEdrpouCode,
        Serial = CertificateSerial,
        Timestamp = CertificateTimeStamp,
        CertificateDateTime = CertificateTimeStamp,
        Address = CertificateAddress,
        IssuerCommonName = CertificateIssuerCommonName,
        Phone = CertificatePhone,
        Comments = Comment,
        Title = CertificateTitle,
        TimeStampDate = CertificateTimeStampDate,
        /// <summary>
        /// CurrentDate carries the value 15, so at runtime it cannot be told apart from
        /// CertificateTimeStampDate.
        /// </summary>
        CurrentDate = CertificateTimeStampDate,
        /// <summary>
        /// AutoSinger resolves to 16, the format-1 signer name placeholder.
        /// </summary>
        AutoSinger = CertificateCommonNameFormat1
    }
}
