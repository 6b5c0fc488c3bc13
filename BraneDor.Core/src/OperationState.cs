/*
 * Status codes for operations and their failures, grouped by topic such as license, token, policy
 * and signature, and marked for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace BraneDor.Core
{
    [DataContract]
    public enum OperationState
    {
        /// <summary>
        /// Ok is zero, so default(OperationState) and an unset field read as success.
        /// </summary>
        [EnumMember] Ok = 0,
        /// <summary>
        /// Values are explicit and out of declaration order; together they cover 0 through 31 with
        /// no repeats, so a new member needs an unused number, the next being 32.
        /// </summary>
        [EnumMember] Error = 4,

        [EnumMember] LicenseError = 1,
        [EnumMember] LicenseExpired = 20,
        [EnumMember] NoLicense = 21,

        [EnumMember] TokenError = 2,
        [EnumMember] TokenExpired = 3,
        [EnumMember] NoToken = 17,

        [EnumMember] NoCertificate = 19,

        [EnumMember] NoClient = 15,
        [EnumMember] NoCommitment = 9,

        [EnumMember] NoPrimarySignature = 6,

        [EnumMember] NoPolicy = 7,

        [EnumMember] NoSigner = 8,

        [EnumMember] NoStorageFilePart = 22,

        [EnumMember] NoFile = 23,

        [EnumMember] NoSignature = 11,

        [EnumMember] NoDocument = 12,

        [EnumMember] BadClient = 16,

        [EnumMember] ChangePolicySignedDocument = 5,

        [EnumMember] CertificateExpired = 18,

        [EnumMember] AlreadySigned = 10,

        [EnumMember] DocumentIntegrityViolation = 13,

        [EnumMember] BadPolicy = 14,

        [EnumMember] BadOffset = 24,

        [EnumMember] SessionClosed = 25,

        [EnumMember] NoProtect = 26,
        [EnumMember] NoUnProtect = 27,
        [EnumMember] NoOrganization = 28,
        [EnumMember] CertificateAlreadyUse = 29,
        [EnumMember] PolicyAlreadyExists = 30,
        [EnumMember] BadCompatibilityMode = 31,
    }
}
