using System;
using System.Runtime.InteropServices;

namespace PelleNia
{
    public class CServerSession : CSession
    {
        #region Fields

        internal unsafe IBaseServerSession* m_pSessionServer = (IBaseServerSession*)IntPtr.Zero;
        internal bool m_bStep1IsDone = false;
        internal UInt32 m_ExpireTime = UInt32.MaxValue;
        internal UInt32 m_ExpiresAt = UInt32.MaxValue;
        internal unsafe X509Certificate* m_RemoteCert = null;
        #endregion

        ////
        //// Summary:
        ////     Whether session is successfully initialized (if true) or not.
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsInitialized()
        {
            // An unset server session counts as not initialized, so hce is never called with a
            // null pointer.
            if (m_pSessionServer == ((IBaseServerSession*)IntPtr.Zero))
                return false;

            // hce takes the base Session view of the server session.
            var f = Module1.hce((Session*)m_pSessionServer);

            GC.KeepAlive(this);
            return f;
        }

    }

    public class CClientSession : CSession
    {
        #region Fields

        internal unsafe ClientSession* m_sessionClient = (ClientSession*)IntPtr.Zero;
        internal bool m_bStep1IsDone = false;
        internal UInt32 m_ExpireTime = UInt32.MaxValue;
        internal UInt32 m_ExpiresAt = UInt32.MaxValue;
        internal unsafe X509Certificate* m_RemoteCert = null;

        #endregion

        ////
        //// Summary:
        ////     Whether session is successfully initialized (if true) or not.
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsInitialized()
        {
            // Like the server variant, an unset client session counts as not initialized.
            if (m_sessionClient == ((ClientSession*)IntPtr.Zero))
                return false;

            var f = Module1.hce((Session*)m_sessionClient);

            GC.KeepAlive(this);
            return f;
        }

    }
}

namespace PelleNia
{
    /// <summary>
    /// Base of the client and server sessions; the session objects themselves belong to the
    /// native engine, so there is nothing of its own to release.
    /// </summary>
    public abstract class CSession : BaseDispose
    {
        internal override void UnmanagedRelease()
        {
        }
    }
}
