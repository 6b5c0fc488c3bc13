namespace PelleNia
{
    public partial class CCertStorage
    {
        /// <summary>
        /// Starts the walk over the store again.
        /// </summary>
        public unsafe void Reset()
        {
            m_pCurrentCert = null;
            m_nextIndex = 1;
        }
    }
}
