/*
 * Holds a native pointer to the store's current certificate and hands it out wrapped in a new
 * CCertificate on request. Release is done by calling Reset.
 */
namespace PelleNia
{
    ////
    //// Summary:
    ////     Сховище сертифікатів.
    public partial class CCertStorage : BaseDispose
    {
        #region Fields

        // Filtering mode. Used for advanced sorting.
        private bool m_filtered = false;

        // Filtering parameters.
        private SubjectType m_subjecttype;
        private SubjSubType m_subjsubtype;

        // Current certificate.
        private unsafe X509Certificate* m_pCurrentCert = null;

        // Position of the next certificate.
        private int m_nextIndex = 1;

        #endregion

        #region Methods

        public unsafe CCertificate GetCurrent()
        {
            CCertificate certificate = null;

            // While no current certificate is set, the initial state, the method returns null
            // rather than a wrapper.
            if (m_pCurrentCert != null)
            {
                certificate = new CCertificate(m_pCurrentCert);
            }

            return certificate;
        }

        internal override void UnmanagedRelease()
        {
            Reset();
        }
        #endregion
    }
}
