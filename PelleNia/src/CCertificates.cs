/*
 * Owns a native certificate list and walks it with one index shared by two iteration styles.
 * GetNext returns a status code and reads the element at the index it has just advanced to.
 * MoveNext and GetCurrent instead read the element one below the index. AddRange frees any
 * previous list and builds a new one by copying from the source. Reset puts the index back to
 * zero, and UnmanagedRelease frees the list and then resets.
 */
using System;
using System.Runtime.InteropServices;

namespace PelleNia
{
    public class CCertificates : BaseDispose
    {
        private unsafe me* m_certList;
        private int m_iterIndex;

        /// <summary>
        /// If no element lies past the index, the method returns 16386 without moving. Otherwise it
        /// advances and wraps the element at the new index; with three elements and index 0 it
        /// reads element 1.
        /// </summary>
        public unsafe int GetNext(ref CCertificate certificate)
        {
            if (Module1.gtz(m_certList) <= (uint)(m_iterIndex + 1))
                return 16386;

            ++m_iterIndex;
            certificate = new CCertificate(Module1.hky(m_certList, (uint)m_iterIndex));

            GC.KeepAlive(this);
            return 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool MoveNext()
        {
            // The value from Module1.gtz minus one is computed as an int, so an empty list gives
            // -1 and index 0 already counts as past the end.
            var _currentItemNumber = (int)Module1.gtz(m_certList) - 1;

            if (m_iterIndex > _currentItemNumber)
            {
                // Parks the index at the size plus one, so a later GetCurrent finds index minus
                // one out of range and returns null; with two elements the index ends at 3.
                m_iterIndex = (int)Module1.gtz(m_certList) + 1;
                GC.KeepAlive(this);
                return false;
            }
            else
            {
                ++m_iterIndex;
            }
            return true;
        }
        public unsafe CCertificate GetCurrent()
        {
            // The uint cast and the index>0 test reject index 0, which Reset sets. After one
            // MoveNext the index is 1 and element 0 is read.
            CCertificate certificate = null;

            // currentItemNumber = m_iterIndex - 1
            if (((uint)(m_iterIndex - 1) < Module1.gtz(m_certList)) && m_iterIndex > 0)
            {
                certificate = new CCertificate(Module1.hky(m_certList, (uint)(m_iterIndex - 1)));
            }
            GC.KeepAlive(this);
            return certificate;
        }

        public void Reset()
        {
            m_iterIndex = 0;
        }

        internal override unsafe void UnmanagedRelease()
        {
            var _ptr = m_certList;
            if (_ptr != null)
            {
                var _objPtr = _ptr;
                // Module1.gsh runs on the list before delete returns its memory.
                Module1.gsh(_objPtr);
                Module1.delete((void*)_objPtr, 4);
            }
            //
            Reset();
        }

        internal unsafe void AddRange(me* certList)
        {
            var _ptr = m_certList;
            if (_ptr != null)
            {
                var _objPtr = _ptr;
                Module1.gsh(_objPtr);
                Module1.delete((void*)_objPtr, 4);
                m_certList = null;
            }
            // An empty source leaves m_certList null after the old list was freed above.
            if (Module1.gtz(certList) != 0U)
            {
                // Allocation and construction are split. If gsi throws, the finally block deletes
                // the raw block; a null allocation gives a null list.
                var val = (me*)Module1.@new(4);
                bool constructed = false;
                me* _newList;
                try
                {
                    if (val != null)
                    {
                        _newList = Module1.gsi(val);
                    }
                    else
                    {
                        _newList = null;
                    }
                    constructed = true;
                }
                finally
                {
                    if (!constructed)
                    {
                        Module1.delete((void*)val, 4);
                    }
                }
                m_certList = _newList;

                int _iter = 0;
                if (0U < Module1.gtz(certList))
                {
                    // Copies each source element in order, passing Module1.hbx's result for index
                    // _iter to Module1.gse on the new list.
                    do
                    {
                        _ptr = m_certList;
                        Module1.gse(_ptr, Module1.hbx(certList, (uint)_iter));
                        ++_iter;
                    }
                    while ((uint)_iter < Module1.gtz(certList));
                }
            }
            GC.KeepAlive(this);
        }
    }
}
