/*
 * Keeps verification results in a native list together with one signed content blob, and turns one
 * native entry at a time into a managed CVerifyResult. GetResult reads fixed offsets of an entry:
 * a leading status byte, an error code at 1208, an embedded certificate at 4, a time-stamp kind at
 * 1212 and a SYSTEMTIME at 1216. AddRenge and SetContent fill the list and the content, and Count
 * casts the list size from Module1.gzo to int.
 */
using System;
using System.Linq;

namespace PelleNia
{
    ////
    //// Summary:
    ////     Результат проверки подлинности подписи
    ////
    //// Fields:
    ////   signerCert:
    ////     Certificate of signer (information about peer).
    ////
    ////   content:
    ////     Already discarded signed data.
    ////
    ////   timeStamp:
    ////     Time stamp from timestamp server (optional).
    ////
    public class CVerifyResult
    {
        // Discarded signed data.
        private byte[] m_SignedData;
        // Certificate of signer.
        private CCertificate m_SignerCert;
        // A timestamp of a document signing.
        private CTimeStamp m_TimeStamp;

        ////
        //// Summary:
        ////     Already discarded signed data.
        public byte[] SignedData
        {
            get
            {
                return m_SignedData;
            }
        }
        ////
        //// Summary:
        ////     Certificate of signer (information about peer).
        public CCertificate SignerCert
        {
            get
            {
                return m_SignerCert;
            }
        }
        ////
        //// Summary:
        ////     Time stamp from timestamp server (optional).
        public CTimeStamp TimeStamp
        {
            get
            {
                return m_TimeStamp;
            }
        }

        /// <summary>
        /// Stores the three references as given; the parameterless constructor leaves all of them
        /// null.
        /// </summary>
        internal CVerifyResult(byte[] signedData, CCertificate signerCert, CTimeStamp timeStamp)
        {
            m_SignedData = signedData;
            m_SignerCert = signerCert;
            m_TimeStamp = timeStamp;
        }

        internal CVerifyResult()
        { }
    }

    public class CVerifyResults : BaseDispose
    {
        #region Fields
        unsafe private aqh* m_resultList;
        unsafe private Blob* m_content;
        #endregion

        #region Properties
        public unsafe int Count
        {
            get
            {
                var result = Module1.gzo(m_resultList);
                GC.KeepAlive(this);
                return (int)result;
            }
        }
        #endregion

        ////
        //// Summary:
        ////     Gets a verification result by index.
        ////
        //// Parameters:
        ////   index:
        ////     Index of the results.
        ////
        //// Returns:
        ////     A verification result.
        public unsafe CVerifyResult GetResult(int index)
        {
            // A negative index fails the first test, and an index equal to the size also throws
            // InvalidArgs; for example, index 2 with two results throws.
            if (index < 0 || (uint)index >= Module1.gzo(m_resultList))
                throw new OblaNoException(OblaNoErrorCode.InvalidArgs);
            
            var v = Module1.hdy(m_resultList, (uint)index);
            // A zero first byte makes the entry unusable, and the int at offset 1208 becomes the
            // exception's error code.
            if (*(byte*)v == 0)
            {
                throw new OblaNoException((OblaNoErrorCode)(*(int*)((byte*)v + 1208)));
            }

            var time_stamp = new CTimeStamp();
            // The stamp starts unavailable, so any kind other than 1 gives a stamp that reports no
            // time.
            time_stamp.Reset();
            var certificate = new CCertificate();
            certificate.LoadFromPKICert((X509Certificate*)((byte*)v + 4));

            // Kind 1 yields an available stamp.
            if (*(int*)((byte*)v + 1212) == 1)
            {
                time_stamp.SetStampTime((_SYSTEMTIME*)((byte*)v + 1216));
            }
            // Kind 2 copies the time in and then clears availability, so IsStampAvailable returns
            // false and GetStampTime returns DateTime.MinValue.
            if (*(int*)((byte*)v + 1212) == 2)
            {
                time_stamp.SetStampTime((_SYSTEMTIME*)((byte*)v + 1216));
                time_stamp.Reset();
            }

            // Every result carries content converted from the same m_content, whatever index was
            // asked for.
            var result = new CVerifyResult(Module1.Blob2BA(m_content), certificate, time_stamp);
            GC.KeepAlive(this);

            return result;
        }

        internal override unsafe void UnmanagedRelease()
        {
            unsafe
            {
                var _ptr = m_resultList;
                if (_ptr != null)
                {
                    var _objPtr = _ptr;
                    // Frees the result list with Module1.gzp and then delete.
                    Module1.gzp(_objPtr);
                    Module1.delete((void*)_objPtr, 4);
                }
            }
            GC.KeepAlive(this);
        }

        internal unsafe void AddRenge(aqh* range)
        {
            // Passes the given range to Module1.hho together with this object's list.
            Module1.hho(m_resultList, range);
            GC.KeepAlive(this);
        }

        internal unsafe void SetContent(Blob* content)
        {
            // Passes this object's content and the given blob to Module1.gxj.
            Module1.gxj(m_content, content);
            GC.KeepAlive(this);
        }
    }
}
