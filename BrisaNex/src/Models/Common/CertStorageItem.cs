/*
 * Records the validity state found for a certificate, identified by its hash, together with the
 * time that state was verified; the empty constructor allows building it by setting properties.
 */
using System;
using BrisaNex.ViewsHelpers.AdditionalClasses;

namespace BrisaNex.Models.Common
{
    public sealed class CertStorageItem
    {
        public CertStorageItem()
        { }

        public CertStorageItem(string certHash, DateTime verifiedDate, ValidityCertTypes validityCertTypes)
        {
            CertHash = certHash;
            VerifiedDate = verifiedDate;
            CertState = validityCertTypes;          
        }

        #region Public Properties

        public string CertHash { get; set; }

        public DateTime VerifiedDate { get; set; }
        
        public ValidityCertTypes CertState { get; set; }
        #endregion
    }
}
