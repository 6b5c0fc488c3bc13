/*
 * Exposes a native user context as properties, each reading or writing a field at a fixed byte
 * offset from m_context. String properties instead pass the address of an embedded string object
 * to Module1.gpg and convert the returned ANSI pointer. Flags are single bytes, read as true when
 * nonzero; ProxyPort takes two bytes, and four-byte ints sit at offsets 48, 68, 80 and 132. Every
 * accessor dereferences m_context without a null check, so it must point at a live context until
 * UnmanagedRelease frees it.
 */
using System;
using System.Runtime.InteropServices;

namespace PelleNia
{
    public class CPKIContext : BaseDispose
    {
        internal unsafe CUserContext* m_context;
        internal bool m_UseModifiedDke;

        /// <summary>
        /// Runs Module1.gpk on the context before delete returns its memory; with no context set,
        /// only KeepAlive runs.
        /// </summary>
        internal override unsafe void UnmanagedRelease()
        {
            var _ptr = m_context;
            if (_ptr != null)
            {
                Module1.gpk(_ptr);
                Module1.delete((void*)_ptr, 140U);
            }
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Backed by the byte at offset 32. The getter treats any nonzero byte as true, while the
        /// setter stores the bool itself.
        /// </summary>
        public unsafe bool ProxyUseFlag
        {
            // Marshals the result as a single byte, as every flag accessor below does.
            [return: MarshalAs(UnmanagedType.U1)]
            get 
            {
                return *((byte*)m_context + 32) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set 
            {
                *(bool*)((byte*)m_context + 32) = value;
            }
        }

        /// <summary>
        /// Reads the string object at offset 0, so the context pointer is cast as it is, with no
        /// added offset.
        /// </summary>
        public unsafe string ProxyUser
        {
            get
            {
                // PtrToStringAnsi copies the native characters into a new managed string.
                // KeepAlive holds this object until that copy is made.
                var result = Marshal.PtrToStringAnsi((IntPtr)(void*)Module1.gpg((utils.String*)m_context));
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Follows the same pattern as ProxyUser, with the string object at offset 4; like the
        /// other string properties it has only a getter.
        /// </summary>
        public unsafe string ProxyPswd
        {
            get
            {
                var result = Marshal.PtrToStringAnsi((IntPtr)(void*)Module1.gpg((utils.String*)((byte*)m_context + 4)));
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Reads the string object at offset 8.
        /// </summary>
        public unsafe string ProxyAddr
        {
            get
            {
                var result = Marshal.PtrToStringAnsi((IntPtr)(void*)Module1.gpg((utils.String*)((byte*)m_context + 8)));
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// A two-byte value at offset 34, lying between the flags at 32 and 36. Writing a wider
        /// type here would overwrite those neighbours.
        /// </summary>
        public unsafe ushort ProxyPort
        {
            get
            {
                return *(ushort*)((byte*)m_context + 34);
            }
            set
            {
                *(ushort*)((byte*)m_context + 34) = value;
            }

        }

        /// <summary>
        /// Reads the string object at offset 12.
        /// </summary>
        public unsafe string PathToStore
        {
            get
            {
                var result = Marshal.PtrToStringAnsi((IntPtr)(void*)Module1.gpg((utils.String*)((byte*)m_context + 12)));
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Flag byte at offset 36; the flags that follow run through 37 to 44 without gaps.
        /// </summary>
        public unsafe bool AutoRefreshFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 36) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 36) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 37.
        /// </summary>
        public unsafe bool CheckCRLsFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 37) != 0;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 37) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 38.
        /// </summary>
        public unsafe bool UseOnlyOwnCACRLsFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 38) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 38) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 39.
        /// </summary>
        public unsafe bool UseOnlyFullCRLFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 39) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 39) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 40.
        /// </summary>
        public unsafe bool SaveDownloadedCertificatesFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 40) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 40) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 41.
        /// </summary>
        public unsafe bool AutoDownloadCRLsFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 41) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 41) = value;
            }
        }

        /// <summary>
        /// Reads the string object at offset 16.
        /// </summary>
        public unsafe string OCSPQuery
        {
            get
            {
                var result = Marshal.PtrToStringAnsi((IntPtr)(void*)Module1.gpg((utils.String*)((byte*)m_context + 16)));
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Reads the string object at offset 20.
        /// </summary>
        public unsafe string TSPQuery
        {
            get
            {
                var result = Marshal.PtrToStringAnsi((IntPtr)(void*)Module1.gpg((utils.String*)((byte*)m_context + 20)));
                GC.KeepAlive(this);
                return result;
            }
        }
        /// <summary>
        /// Flag byte at offset 42.
        /// </summary>
        public unsafe bool UseOCSFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 42) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 42) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 84; it sits beyond the int at 80 and next to the encryption flag at
        /// 85.
        /// </summary>
        public unsafe bool UseDynamicDecryptionScheme
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 84) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 84) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 85.
        /// </summary>
        public unsafe bool UseDynamicEncryptionScheme
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 85) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 85) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 43, stored between the flags at 42 and 44 even though it is declared
        /// here.
        /// </summary>
        public unsafe bool UseOCSBeforeCRLFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 43) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 43) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 44.
        /// </summary>
        public unsafe bool UseTSFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 44) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 44) = value;
            }
        }
        /// <summary>
        /// Stored as a signed int at offset 48. The casts only reinterpret bits, so 3000000000 is
        /// written as a negative int and read back unchanged.
        /// </summary>
        public unsafe uint CheckedStateExpirationPeriod
        {
            get
            {
                return (uint)(*(int*)((byte*)m_context + 48));
            }
            set
            {
                *(int*)((byte*)m_context + 48) = (int)value;
            }
        }
        /// <summary>
        /// Flag byte at offset 52, just after the four-byte value at 48.
        /// </summary>
        public unsafe bool OfflineMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 52) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 52) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 54; no property here uses offset 53.
        /// </summary>
        public unsafe bool UseOCSPWithCRLVerification
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 54) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 54) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 55.
        /// </summary>
        public unsafe bool SkipCertChainVerification
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 55) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 55) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 56.
        /// </summary>
        public unsafe bool CheckExpirationOnlyOnUserCert
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 56) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 56) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 57.
        /// </summary>
        public unsafe bool DownloadGzipedCRL
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 57) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 57) = value;
            }
        }

        /// <summary>
        /// Reads the string object at offset 24, the last of the string fields.
        /// </summary>
        public unsafe string UserAgentName
        {
            get
            {
                var result = Marshal.PtrToStringAnsi((IntPtr)(void*)Module1.gpg((utils.String*)((byte*)m_context + 24)));
                GC.KeepAlive(this);
                return result;
            }
        }
        /// <summary>
        /// Flag byte at offset 58; ClearOCSPTable works on the object at 60.
        /// </summary>
        public unsafe bool UseCRLNameFromPKID
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 58) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 58) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 64.
        /// </summary>
        public unsafe bool UseOnlyOCSPQueryStr
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 64) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 64) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 72, just after the int at 68 used by SignatureFormat.
        /// </summary>
        public unsafe bool UseOldFormPrivKey
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get 
            {
                return *((byte*)m_context + 72) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set 
            {
                *(bool*)((byte*)m_context + 72) = value;
            }
        }

        /// <summary>
        /// Flag byte at offset 73.
        /// </summary>
        public unsafe bool UseOldSignatureFormat
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 73) != 0;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 73) = value;
            }
        }

        /// <summary>
        /// Flag byte at offset 74.
        /// </summary>
        public unsafe bool UseOldEncrFormat
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 74) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 74) = value;
            }
        }

        /// <summary>
        /// Flag byte at offset 76.
        /// </summary>
        public unsafe bool CheckKeyUsage
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 76) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 76) = value;
            }
        }

        /// <summary>
        /// Converts between the enum and the native int at offset 80: Module1.dap on read and
        /// Module1.dao on write, not a plain cast.
        /// </summary>
        public unsafe UsageTypes TerminatedHybridKeyUsages
        {
            get
            {
                //convert the native usage value to UsageTypes
                var result = (UsageTypes)Module1.dap(*(int*)((byte*)m_context + 80));

                GC.KeepAlive(this);
                return result;
            }
            set
            {
                //convert UsageTypes to the native usage value
                var usageType = Module1.dao(value);
                *(int*)((byte*)m_context + 80) = usageType;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Casts the int at offset 68 straight to the enum, so any stored int comes back as a
        /// SignFormats value even if it names no member.
        /// </summary>
        public unsafe SignFormats SignatureFormat
        {
            get
            {
                return (SignFormats)(*(int*)((byte*)m_context + 68));
            }
            set
            {
                *(int*)((byte*)m_context + 68) = (int)value;
            }
        }

        /// <summary>
        /// Flag byte at offset 87.
        /// </summary>
        public unsafe bool UseOnlyOCSPtable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 87) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 87) = value;
            }
        }

        /// <summary>
        /// Flag byte at offset 88.
        /// </summary>
        public unsafe bool UseOnlyTSPtable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 88) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 88) = value;
            }
        }
        /// <summary>
        /// Flag byte at offset 122.
        /// </summary>
        public unsafe bool NonSetSignatureTime
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 122) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 122) = value;
            }
        }

        /// <summary>
        /// Obtained from Module1.hdt on the whole context rather than from a fixed offset.
        /// </summary>
        public unsafe string SignatureAlgorithm
        {
            get
            {
                var result = Marshal.PtrToStringAnsi((IntPtr)(void*)Module1.hdt(m_context));
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Flag byte at offset 123.
        /// </summary>
        public unsafe bool IncludeSenderCertificateInEnvelope
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 123) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 123) = value;
            }
        }

        /// <summary>
        /// Flag byte at offset 124.
        /// </summary>
        public unsafe bool UseOtherStructureFormat
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 124) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 124) = value;
            }
        }

        /// <summary>
        /// Plain int at offset 132, passed through with no range check, so negative values are
        /// stored as given.
        /// </summary>
        public unsafe Int32 GracePeriodYearsAfterExpiration
        {
            get
            {
                return *(int*)((byte*)m_context + 132);
            }
            set
            {
                *(int*)((byte*)m_context + 132) = value;
            }
        }

        /// <summary>
        /// Flag byte at offset 136, the highest offset any property here touches.
        /// </summary>
        public unsafe bool UseOnlyDstu7564ForSignature
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return *((byte*)m_context + 136) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(bool*)((byte*)m_context + 136) = value;
            }
        }

        /// <summary>
        /// Calls Module1.hgl on the embedded object at offset 60 only when Module1.hgk returns
        /// false for it; otherwise nothing changes.
        /// </summary>
        public unsafe void ClearOCSPTable()
        {
            if (Module1.hgk((op*)((byte*)m_context + 60)))
            {
                GC.KeepAlive(this);
            }
            else
            {
                Module1.hgl((op*)((byte*)m_context + 60));
                GC.KeepAlive(this);
            }
        }
    }
}
