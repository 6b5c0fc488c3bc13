/*
 * Starts a native hashing iteration in one of three ways: tied to a private key, which must carry
 * a signing certificate, with no key at all, or tied to a certificate.
 */
using System;
using System.Runtime.InteropServices;

namespace PelleNia
{
    public class CHashIterator : BaseDispose
    {
        unsafe private HashDataIt* m_HashIter;
        public unsafe void Begin([In] CPrivateKey privateKey)
        {
            if (privateKey != null)
            {
                // A key without its signing certificate throws before any native call is made.
                if (!privateKey.IsSignCertPresent())
                {
                    throw new OblaNoException(OblaNoErrorCode.CertSignConformPrivateKeyNotFound);
                }

                Module1.hcu(m_HashIter, privateKey.GetPrivateKey());

                GC.KeepAlive(this);
            }
            else
            {
                // With a null key, the iteration starts with a null key pointer instead of
                // throwing.
                Module1.hcu(m_HashIter, null);
                GC.KeepAlive(this);
            }
        }

        public unsafe void BeginOnCert([In] CCertificate certificate)
        {
            // Unlike Begin, a null certificate is rejected with ArgumentNullException.
            if (certificate is null)
            {
                throw new ArgumentNullException("certificate");
            }
            else
            {
                Module1.hcv(m_HashIter, certificate.GetCertificate());

                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// The native object is the engine's; nothing of this class's own is allocated here.
        /// </summary>
        internal override void UnmanagedRelease()
        {
        }
    }
}
