using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace PelleNia
{
    public class CTimeStamp : BaseDispose
    {
        unsafe private _SYSTEMTIME* m_stTime;
        private bool m_bIsAvailable;

        public unsafe CTimeStamp()
        {
            // The 16-byte SYSTEMTIME that UnmanagedRelease frees.
            m_stTime = (_SYSTEMTIME*)Module1.@new(16U);
        }

        ////
        //// Summary:
        ////     Test if time info is available.
        ////
        //// Returns:
        ////     true if time stamp is available.
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsStampAvailable()
        {
            return m_bIsAvailable;
        }

        ////
        //// Summary:
        ////     Sets time stamp.
        ////
        //// Parameters:
        ////   srcTime:
        ////     Date/Time.
        public unsafe void SetStampTime([In] DateTime srcTime)
        {
            DateTime tmpTime = srcTime;
            // Converts via OLE Automation date, which has millisecond resolution and a limited
            // year range.
            double outDateValue = tmpTime.ToOADate();

            //Convert Dates from OADate to native _SYSTEMTIME structure
            Module1.VariantTimeToSystemTime(outDateValue, m_stTime);
            // Marks the stamp available only after the native conversion has run.
            m_bIsAvailable = true;
        }
        
        ////
        //// Summary:
        ////     Sets time stamp from the engine's SYSTEMTIME.
        internal unsafe void SetStampTime(_SYSTEMTIME* srcTime)
        {
            *m_stTime = *srcTime;
            m_bIsAvailable = true;
        }

        ////
        //// Summary:
        ////     Gets the time stamp, or DateTime.MinValue when none is available.
        public unsafe DateTime GetStampTime()
        {
            if (!m_bIsAvailable)
                return DateTime.MinValue;

            double time;
            Module1.SystemTimeToVariantTime(m_stTime, &time);
            return DateTime.FromOADate(time);
        }

        ////
        //// Summary:
        ////     Clears time stamp (stating that time is not available).
        public void Reset()
        {
            // Leaves the stored time untouched; only the availability flag changes.
            m_bIsAvailable = false;
        }

        internal override unsafe void UnmanagedRelease()
        {
            // Frees the 16-byte SYSTEMTIME; the size must match its allocation.
            Module1.delete((void*)m_stTime, 16U);
            GC.KeepAlive(this);
        }
    }
}
