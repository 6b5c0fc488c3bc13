/*
 * Wraps a native extensions pointer and hands it to Module1.release_extensions on release.
 */
using System;

namespace PelleNia
{
    public class Extensions : BaseDispose
    {
        unsafe private pki.IPKIExtensions* extensions_;

        internal override unsafe void UnmanagedRelease()
        {
            Module1.release_extensions(extensions_);
            GC.KeepAlive(this);
        }
    }
}
