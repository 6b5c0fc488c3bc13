using System;

namespace PelleNia
{
    public class CEnvelopIterator : BaseDispose//Object of generation for cyphering the messages by hybrid scheme
    {
        unsafe private Blob* m_EndBlob;
        unsafe private ICipher* m_CryptCtx;
        private bool m_IsInit;

        ////
        //// Summary:
        ////     Terminates hybrid encryption session and frees resources allocated.
        public unsafe byte[] End()
        {
            if (!m_IsInit)
            {
                throw new OblaNoException(OblaNoErrorCode.InvalidArgs);
            }

            // Cleared before the blob is read, so a second End throws InvalidArgs even if Blob2BA
            // fails.
            m_IsInit = false;

            // Returns a managed copy of the final blob.
            var result = Module1.Blob2BA(m_EndBlob);
            GC.KeepAlive(this);
            return result;
        }

        ////
        //// Summary:
        ////     Gets enveloped message.
        public unsafe byte[] GetEnvelopedData()
        {
            if (!m_IsInit)
            {
                throw new OblaNoException(OblaNoErrorCode.InvalidArgs);
            }

            // Does not end the session, so it can be called repeatedly before End.
            var result = Module1.Blob2BA(m_EndBlob);
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// The native object is the engine's; nothing of this class's own is allocated here.
        /// </summary>
        internal override void UnmanagedRelease()
        {
        }
    }
}
