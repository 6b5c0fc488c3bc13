/*
 * Gives derived classes a dispose pattern: the public Dispose takes the disposing path, which
 * calls the derived UnmanagedRelease once, marks the object, then suppresses finalization.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace PelleNia
{
    public abstract class BaseDispose : IDisposable
    {
        /// <summary>
        /// Set only on the disposing path, so repeated Dispose calls release once.
        /// </summary>
        internal bool m_isDisposed;

        public BaseDispose()
        {
            m_isDisposed = false;
        }

        /// <summary>
        /// Disposing object
        /// </summary>
        /// <param name="disposing">Flag for deleting managed (.NET) resources</param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                _disposingObj();
            else
            {
                // This path calls UnmanagedRelease without reading or setting m_isDisposed.
                _disposingObjDestructor();
            }
        }

        private void _disposingObj()
        {
            if (!m_isDisposed)
            {
                UnmanagedRelease();
                m_isDisposed = true;
            }
        }

        private void _disposingObjDestructor()
        {
            UnmanagedRelease();
        }

        /// <summary>
        /// Derived classes free their unmanaged resources here.
        /// </summary>
        abstract internal void UnmanagedRelease();

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            // After the release, the runtime skips any finalizer for this object.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
