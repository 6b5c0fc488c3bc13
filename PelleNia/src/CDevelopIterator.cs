namespace PelleNia
{
    public class CDevelopIterator : BaseDispose//object of generation for developing the messages by hybrid scheme
    {
        unsafe private GOST28147* m_CryptCtx;
        private bool m_IsInit;

        ////
        //// Summary:
        ////     Terminates hybrid decryption session.
        public void End()
        {
            if (!m_IsInit)
            {
                throw new OblaNoException(OblaNoErrorCode.InvalidArgs);
            }
            
            // Only clears the flag; the cipher context is not released here.
            m_IsInit = false;
        }
        /// <summary>
        /// The native object is the engine's; nothing of this class's own is allocated here.
        /// </summary>
        internal override void UnmanagedRelease()
        {
        }
    }
}
