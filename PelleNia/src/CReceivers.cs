/*
 * Holds a native certificate list and a native user context for the receivers. SetPKIContext
 * passes this context and a CPKIContext's context to Module1.hhd and records that a context is
 * present. UnmanagedRelease frees both, each with its own cleanup call followed by delete.
 */
using System;
using System.Runtime.InteropServices;

namespace PelleNia
{
    public class CReceivers : BaseDispose
    {
        internal unsafe me* m_arrCerts;
        internal unsafe CUserContext* m_context;
        internal bool m_context_present;

        internal override unsafe void UnmanagedRelease()
        {
            unsafe
            {
                var _ptr = m_arrCerts;
                if (_ptr != null)
                {
                    // Uses the same gsh-then-delete sequence as CCertificates uses for its list.
                    Module1.gsh(_ptr);
                    Module1.delete((void*)_ptr, 4);
                }
                //
                var _context = m_context;
                if (_context != null)
                {
                    // Uses the same gpk-then-delete sequence as CPKIContext uses for its context.
                    Module1.gpk(_context);
                    Module1.delete((void*)_context, 140);
                }
            }
            GC.KeepAlive(this);
        }
        
        public unsafe void SetPKIContext([In] CPKIContext context)
        {
            // A null context throws before any native call and leaves m_context_present unchanged.
            if (context == null)
                throw new ArgumentNullException("context");
            Module1.hhd(m_context, context.m_context);
            m_context_present = true;
        }
    }
}
