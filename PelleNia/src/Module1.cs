/*
 * Static helpers that act on raw pointers to native structures, reading and writing their fields
 * at fixed byte offsets rather than through declared members. Most helpers follow one convention:
 * Construct and Copy fill the object at self and return self, Destroy releases what self holds,
 * and Move or Detach hand a resource on and clear the source. The Win32 and COM wrappers turn
 * failures into HRESULT values and either return them or pass them to cuu. A group of Construct,
 * Copy, Matches and Destroy helpers builds small match objects that compare a stored algorithm,
 * signer, issuer and serial, blob or certificate against candidates. The rest covers usage-flag
 * mapping, guarded arithmetic and buffer, handle and string bookkeeping.
 */
using DigestFromSignatureAlgorithm = OblaNoCommon.au.__l18.lo;
using SignerFromSignature = OblaNoCommon.au.__l26.lq;
using __FindSignatureBySigner = OblaNoCommon.au.__l37.lr;
using __FindIssuerAndSN = OblaNoCommon.au.__l41.ls;
using KeyIdentifier = OblaNoCommon.au.__l47.lt;

internal partial class Module1
{
    /// <summary>
    /// Placement form: nothing is allocated and the caller's _Where is handed back, so the caller
    /// owns that memory and its lifetime.
    /// </summary>
    internal static unsafe void* @new(uint size, void* _Where, ar.__clr_placement_new_t placement)
    {
        return _Where;
    }

    internal static unsafe void delete(void* pointer, void* place, ar.__clr_placement_new_t placement)
    {
    }

    /// <summary>
    /// Same placement behavior without the tag argument: the returned pointer is always _Where.
    /// </summary>
    internal static unsafe void* @new(uint _Size, void* _Where)
    {
        return _Where;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool AlwaysFalse()
    {
        return false;
    }

    internal static int MaxInt32()
    {
        return int.MaxValue;
    }

    internal static unsafe void Destroy(std.exception_ptr* self)
    {
        __ExceptionPtrDestroy((void*)self);
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.exception_ptr* Copy(std.exception_ptr* self, std.exception_ptr* _Rhs)
    {
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        // Both 4-byte words of self are zeroed above before __ExceptionPtrCopy runs, so the copy
        // starts from an empty object instead of whatever bytes self held.
        __ExceptionPtrCopy((void*)self, (void*)_Rhs);
        return self;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.gb* Assign(std.gb* self, std.gb* other)
    {
        return self;
    }

    internal static unsafe void* Allocate(uint _Bytes)
    {
        // Forwards to the one-argument @new. Unlike the placement overloads, this one is expected
        // to return fresh memory of _Bytes bytes.
        return @new(_Bytes);
    }

    internal static unsafe void OrphanAll(std._Container_base0* self)
    {
    }

    internal static unsafe void SwapProxyAndIterators(std._Container_base0* self, std._Container_base0* other)
    {
    }

    internal static unsafe void AllocProxy(std._Container_base0* self, std._Fake_allocator* allocator)
    {
    }

    internal static unsafe void Adopt(std._Iterator_base0* self, void* parent)
    {
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std._Iterator_base12* Copy(std._Iterator_base12* self, std._Iterator_base12* _Right)
    {
        *(int*)((byte*)self + 4) = 0;
        *(int*)self = *(int*)_Right;
        // Only the first word is taken from _Right. The second word of self is reset to zero, not
        // copied.
        return self;
    }

    internal static unsafe std._Iterator_base12* Assign(std._Iterator_base12* self, std._Iterator_base12* _Right)
    {
        *(int*)self = *(int*)_Right;
        // Unlike Copy, the second word of self is left as it was.
        return self;
    }

    internal static unsafe std._Fake_proxy_ptr_impl* Construct(std._Fake_proxy_ptr_impl* self, std._Fake_allocator* allocator, std._Container_base0* container)
    {
        return self;
    }

    internal static unsafe void Destroy(std._Fake_proxy_ptr_impl* self)
    {
    }

    internal static int HRESULT_FROM_WIN32(uint x)
    {
        // Values that are zero or negative as signed ints pass through unchanged, so success codes
        // and existing HRESULTs are not wrapped twice. A positive Win32 code keeps its low 16 bits
        // and is ORed with 2147942400 (0x80070000), which sets the failure bit and facility 7.
        // Example: x = 5 gives 0x80070005, which is -2147024891.
        uint result;
        if ((int)x <= 0)
        {
            result = x;
        }
        else
        {
            result = (x & 65535u) | 2147942400u;
        }
        return (int)result;
    }

    internal static unsafe int Multiply(uint* piResult, uint iLeft, uint iRight)
    {
        // The product is formed in 64 bits, so the overflow test sees the exact value. Example:
        // 65536 * 65536 = 4294967296 exceeds 4294967295 and fails, while 65535 * 65537 =
        // 4294967295 fits.
        ulong product = (ulong)iLeft * (ulong)iRight;
        if (product > 4294967295ul)
        {
            // On overflow a failing code is returned and *piResult keeps its previous contents, so
            // callers must check the result before reading it.
            return -2147024362;
        }
        *piResult = (uint)product;
        return 0;
    }

    internal static unsafe int MultiplySize(uint* piResult, uint iLeft, uint iRight)
    {
        // Same 64-bit overflow check as Multiply, with the same failing code and the same
        // untouched output on overflow.
        ulong product = (ulong)iLeft * (ulong)iRight;
        if (product > 4294967295ul)
        {
            return -2147024362;
        }
        *piResult = (uint)product;
        return 0;
    }

    internal static unsafe ATL.CAtlException* Construct(ATL.CAtlException* self, int hr)
    {
        *(int*)self = hr;
        return self;
    }

    internal static unsafe void Destroy(ATL.CComCriticalSection* self)
    {
    }

    internal static unsafe int Init(ATL.CComCriticalSection* self)
    {
        int hr = 0;
        // A zero return from gos is treated as failure. The thread's last Win32 error is then
        // converted the same way HRESULT_FROM_WIN32 does it, and a success leaves hr at 0.
        if (gos((_RTL_CRITICAL_SECTION*)self, 0u, 0u) == 0)
        {
            uint error = GetLastError();
            uint code;
            if ((int)error <= 0)
            {
                code = error;
            }
            else
            {
                code = (error & 65535u) | 2147942400u;
            }
            hr = (int)code;
        }
        return hr;
    }

    internal static unsafe int Term(ATL.CComCriticalSection* self)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)self);
        return 0;
    }

    internal static unsafe HINSTANCE__* GetModuleInstance(ATL.CAtlBaseModule* self)
    {
        // The module instance handle is stored 4 bytes into the module object.
        return *(HINSTANCE__**)((byte*)self + 4);
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe ATL.CComBSTR* Copy(ATL.CComBSTR* self, ATL.CComBSTR* src)
    {
        // The duplicate comes from CopyValue, so a null source leaves self null without raising
        // anything.
        char* copy = CopyValue(src);
        *(char**)self = copy;
        // Only a non-null source that produced a null copy counts as allocation failure, and that
        // failure is handed to cuu.
        if (*(int*)src != 0 && copy == null)
        {
            cuu(-2147024882);
        }
        return self;
    }

    internal static unsafe char* CopyValue(ATL.CComBSTR* self)
    {
        uint bstr = (uint)(*(int*)self);
        if (bstr == 0u)
        {
            return null;
        }
        // The copy is made by byte length rather than by scanning for a terminating zero, so
        // embedded zero characters survive.
        uint length = SysStringByteLen(bstr);
        return SysAllocStringByteLen(*(int*)self, length);
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsNull(ATL.CComBSTR* self)
    {
        return *(int*)self == 0;
    }

    internal static unsafe void Destroy(ATL.CComBSTR* self)
    {
        // Frees the string held in the first word. Callers must not use self's pointer afterwards.
        SysFreeString(*(int*)self);
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe ATL.CComVariant* Copy(ATL.CComVariant* self, ATL.CComVariant* varSrc)
    {
        *(short*)self = 0;
        int hr = VariantCopy((tagVARIANT*)self, (tagVARIANT*)varSrc);
        // On failure the destination is turned into a VT_ERROR variant (type 10) whose error code
        // at offset 8 is hr, and then cuu receives the same hr.
        if (hr < 0)
        {
            *(short*)self = 10;
            *(int*)((byte*)self + 8) = hr;
            cuu(hr);
        }
        return self;
    }

    internal static unsafe int CopyFrom(ATL.CComVariant* self, tagVARIANT* pSrc)
    {
        // Returns VariantCopy's HRESULT directly, with no error variant and no call to cuu. Self
        // must already hold a valid variant, because VariantCopy clears it.
        return VariantCopy((tagVARIANT*)self, pSrc);
    }

    internal static unsafe void InternalCopy(ATL.CComVariant* self, tagVARIANT* pSrc)
    {
        // Self is not reset first, so it must already hold a valid variant. On failure it is
        // rewritten as a VT_ERROR variant carrying hr before cuu is called.
        int hr = VariantCopy((tagVARIANT*)self, pSrc);
        if (hr < 0)
        {
            *(short*)self = 10;
            *(int*)((byte*)self + 8) = hr;
            cuu(hr);
        }
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe ATL.CHandle* Move(ATL.CHandle* self, ATL.CHandle* h)
    {
        // Ownership moves: the handle is read from h, h is zeroed, and only self keeps the value,
        // so a later release of h affects nothing.
        void* handle = *(void**)h;
        *(int*)h = 0;
        *(void**)self = handle;
        return self;
    }

    /// <summary>
    /// Stores h as it is. Any handle self held before is replaced without being touched here.
    /// </summary>
    internal static unsafe void Attach(ATL.CHandle* self, void* h)
    {
        *(void**)self = h;
    }

    internal static unsafe void* Detach(ATL.CHandle* self)
    {
        // Returns the held handle and zeroes self, so the caller becomes its only owner.
        void* handle = *(void**)self;
        *(int*)self = 0;
        return handle;
    }

    internal static unsafe ATL.CAtlReleaseManagedClassFactories* Construct(ATL.CAtlReleaseManagedClassFactories* self)
    {
        return self;
    }

    internal static unsafe void RegisterReleaseAtExit()
    {
        // cxf is registered with _atexit_m, so it runs during process exit.
        _atexit_m((delegate*<void>)(&cxf));
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe ATL.CRegKey* Move(ATL.CRegKey* self, ATL.CRegKey* key)
    {
        // The key handle sits at offset 0, the value at offset 4 and the transaction manager
        // pointer at offset 8. All three are read before the source is cleared, so the source ends
        // up holding nothing.
        uint samWow64 = (uint)(*(int*)((byte*)key + 4));
        ATL.CAtlTransactionManager* transactionManager = *(ATL.CAtlTransactionManager**)((byte*)key + 8);
        HKEY__* hKey = *(HKEY__**)key;
        *(int*)key = 0;
        *(int*)((byte*)key + 4) = 0;
        *(int*)((byte*)key + 8) = 0;
        *(HKEY__**)self = hKey;
        *(int*)((byte*)self + 4) = (int)samWow64;
        *(ATL.CAtlTransactionManager**)((byte*)self + 8) = transactionManager;
        return self;
    }

    internal static unsafe HKEY__* Detach(ATL.CRegKey* self)
    {
        // The handle is returned to the caller, and the two other fields are zeroed along with it.
        HKEY__* hKey = *(HKEY__**)self;
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        return hKey;
    }

    internal static unsafe void Attach(ATL.CRegKey* self, HKEY__* hKey)
    {
        *(HKEY__**)self = hKey;
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
    }

    internal static unsafe int WinModuleInit(ATL._ATL_WIN_MODULE70* pWinModule)
    {
        // A null pointer is rejected with a failing code before any field is read.
        if (pWinModule == null)
        {
            return -2147024809;
        }
        // The record is accepted only when its first int equals 44. Any other value returns the
        // same failing code.
        if (*(int*)pWinModule != 44)
        {
            return -2147024809;
        }
        *(int*)((byte*)pWinModule + 28) = 0;
        // After the field at offset 28 is zeroed, the critical section embedded at offset 4 is
        // initialized, and its HRESULT becomes the result.
        return Init((ATL.CComCriticalSection*)((byte*)pWinModule + 4));
    }

    internal static unsafe void Destroy(ATL.CComTypeInfoHolder.stringdispid* self)
    {
        // Releases the string held in the first word of the entry.
        SysFreeString(*(int*)self);
    }

    internal static unsafe void* Allocate(ATL.CWin32Heap* self, uint nBytes)
    {
        // The heap handle lives at offset 4. Allocation uses flags 0, so a failure comes back as
        // the null pointer HeapAlloc returns.
        return HeapAlloc(*(void**)((byte*)self + 4), 0u, nBytes);
    }

    internal static unsafe void Free(ATL.CWin32Heap* self, void* p)
    {
        // A null p is ignored, so freeing an empty pointer is harmless.
        if (p != null)
        {
            HeapFree(*(void**)((byte*)self + 4), 0u, p);
        }
    }

    internal static unsafe uint GetSize(ATL.CWin32Heap* self, void* p)
    {
        // Reports the size that HeapSize gives for p on the same heap handle. p must belong to
        // that heap.
        return HeapSize(*(void**)((byte*)self + 4), 0u, p);
    }

    internal static unsafe void* GetData(ATL.CStringData* self)
    {
        // The character data begins 16 bytes after the start of the header. The sb helpers below
        // rely on this same 16-byte offset in the other direction.
        return (void*)((byte*)self + 16);
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsLocked(ATL.CStringData* self)
    {
        // The record counts as locked when its int at offset 12 is negative. For example, the
        // value 2 set by the CNilStringData constructor reads as not locked.
        return *(int*)((byte*)self + 12) < 0;
    }

    internal static unsafe ATL.CNilStringData* Construct(ATL.CNilStringData* self)
    {
        *(int*)self = 0;
        *(int*)((byte*)self + 12) = 2;
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        *(short*)((byte*)self + 16) = 0;
        *(short*)((byte*)self + 18) = 0;
        return self;
    }

    internal static unsafe void SetManager(ATL.CNilStringData* self, ATL.IAtlStringMgr* pMgr)
    {
        *(ATL.IAtlStringMgr**)self = pMgr;
    }

    internal static unsafe ATL.IAtlStringMgr* GetStringManager(ATL.CAtlStringMgr* self)
    {
        return (ATL.IAtlStringMgr*)self;
    }

    internal static unsafe ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* Construct(ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* self)
    {
        // cyc runs when the static initializer is constructed, and InitializeStringManager calls
        // it too.
        cyc();
        return self;
    }

    internal static unsafe void* AsPointer(ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* self)
    {
        return (void*)self;
    }

    internal static unsafe void InitializeStringManager()
    {
        cyc();
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe ATL.CFileTimeSpan* Copy(ATL.CFileTimeSpan* self, ATL.CFileTimeSpan* span)
    {
        *(long*)self = *(long*)span;
        return self;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool TypeInfoEquals(type_info* self, type_info* _Other)
    {
        // Both sides are compared from offset 4 onward, and a zero from __std_type_info_compare
        // means equal.
        return __std_type_info_compare((__std_type_info_data*)((byte*)self + 4), (__std_type_info_data*)((byte*)_Other + 4)) == 0;
    }

    internal static void _Check_memory_order(uint _Order)
    {
    }

    internal static unsafe void Destroy(std._Ref_count_base* self)
    {
    }

    internal static unsafe void* GetDeleter(std._Ref_count_base* self, type_info* typeInfo)
    {
        return null;
    }

    internal static unsafe std._Ref_count_base* Construct(std._Ref_count_base* self)
    {
        *(int*)((byte*)self + 4) = 1;
        *(int*)((byte*)self + 8) = 1;
        return self;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.stop_token* Copy(std.stop_token* self, std.stop_token* _Other)
    {
        // The copy shares the same state pointer. When that pointer is non-null, gsw is called on
        // its first word with 1 and relaxed ordering. A null state is copied without any call.
        std._Stop_state* state = *(std._Stop_state**)_Other;
        *(std._Stop_state**)self = state;
        if (state != null)
        {
            gsw((std.jx*)state, 1u, std.memory_order.relaxed);
        }
        return self;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.stop_source* Copy(std.stop_source* self, std.stop_source* _Other)
    {
        // Same sharing as the token copy, but gsw is called on the word 4 bytes into the state
        // with 2.
        std._Stop_state* state = *(std._Stop_state**)_Other;
        *(std._Stop_state**)self = state;
        if (state != null)
        {
            gsw((std.jx*)((byte*)state + 4), 2u, std.memory_order.relaxed);
        }
        return self;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AreEqual(PKIInteger* op1, PKIInteger* op2)
    {
        // Thin wrapper: the answer is whatever gwr returns for the two integers.
        return gwr(op1, op2);
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AreEqual(Name* op1, Name* op2)
    {
        return gvc(op1, op2);
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AreNotEqual(Name* op1, Name* op2)
    {
        // Negates the gvc comparison used by AreEqual for names.
        return !gvc(op1, op2);
    }

    internal static unsafe uint* Min(uint* _Left, uint* _Right)
    {
        uint* result;
        // Ties return _Left, and the result is a pointer to one of the inputs, not a copy of its
        // value.
        if (*_Right >= *_Left)
        {
            result = _Left;
        }
        else
        {
            result = _Right;
        }
        return result;
    }

    internal static unsafe uint* Max(uint* _Left, uint* _Right)
    {
        uint* result;
        // Ties return _Left here as well, so Min and Max both return the same pointer when the
        // values are equal.
        if (*_Left >= *_Right)
        {
            result = _Left;
        }
        else
        {
            result = _Right;
        }
        return result;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.dl* Assign(std.dl* self, std.dl* other)
    {
        *(int*)self = *(int*)other;
        *(int*)((byte*)self + 4) = *(int*)((byte*)other + 4);
        return self;
    }

    internal static int KeyUsageFlagsFromUsageType(PelleNia.UsageTypes usage_types)
    {
        int flags;
        // Signature maps to 192, encryption to 8, and the combined type to 200, which is 192 | 8.
        // Any other value, including UsageUnknown, maps to 0.
        switch (usage_types)
        {
            case PelleNia.UsageTypes.UsageSignature:
                flags = 192;
                break;

            case PelleNia.UsageTypes.UsageEncription:
                flags = 8;
                break;

            default:
                flags = ((usage_types != PelleNia.UsageTypes.UsageSignatureAndEncription) ? 0 : 200);
                break;
        }
        return flags;
    }

    internal static PelleNia.UsageTypes UsageTypeFromKeyUsageFlags(int keyUsageFlagsSet)
    {
        PelleNia.UsageTypes usage;
        // Mask 134 (128 | 4 | 2) detects signature bits, and mask 56 (32 | 16 | 8) detects
        // encryption bits. Example: 200 gives 200 & 134 = 128 and 200 & 56 = 8, so both are set
        // and the result is UsageSignatureAndEncription. 192 gives 128 and 0, which is
        // UsageSignature.
        int signatureBits = keyUsageFlagsSet & 134;
        int encryptionBits = keyUsageFlagsSet & 56;
        int hasEncryption;
        if (encryptionBits == 0)
        {
            hasEncryption = 0;
        }
        else
        {
            hasEncryption = 1;
        }
        int hasSignature;
        if (signatureBits == 0)
        {
            hasSignature = 0;
        }
        else
        {
            hasSignature = 1;
        }
        // The combined type is chosen only when both groups are present. A set with only bit 64
        // matches neither mask and yields UsageUnknown, so mapping 192 back and forth keeps the
        // signature type through bit 128 alone.
        if ((hasEncryption & hasSignature) != 0)
        {
            usage = PelleNia.UsageTypes.UsageSignatureAndEncription;
        }
        else if (signatureBits != 0)
        {
            usage = PelleNia.UsageTypes.UsageSignature;
        }
        else if (encryptionBits != 0)
        {
            usage = PelleNia.UsageTypes.UsageEncription;
        }
        else
        {
            usage = PelleNia.UsageTypes.UsageUnknown;
        }
        return usage;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool Matches(DigestFromSignatureAlgorithm* self, AlgorithmID* alg)
    {
        // The OIDs of the candidate and of the stored algorithm are both obtained through gyr and
        // then compared with gwp.
        OID* oid = gyr(alg);
        OID* ownOid = gyr((AlgorithmID*)self);
        return gwp(oid, ownOid);
    }

    internal static unsafe DigestFromSignatureAlgorithm* Construct(DigestFromSignatureAlgorithm* self, AlgorithmID* __digest)
    {
        // The match object stores its own copy of the algorithm, made with gyo.
        // Destroy(DigestFromSignatureAlgorithm*) releases it.
        gyo((AlgorithmID*)self, __digest);
        return self;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool Matches(SignerFromSignature* self, SignerInfo* signer)
    {
        // Signers are compared by their gzl blobs through gxn, so two signer records with equal
        // blobs match.
        Blob* signatureValue = gzl(signer);
        Blob* ownSignatureValue = gzl((SignerInfo*)self);
        int matches;
        if (!gxn(signatureValue, ownSignatureValue))
        {
            matches = 0;
        }
        else
        {
            matches = 1;
        }
        return matches != 0;
    }

    internal static unsafe SignerFromSignature* Construct(SignerFromSignature* self, SignerInfo* __signerInfo)
    {
        // The signer is copied into the match object with gzh, and Destroy releases it with gzi.
        gzh((SignerInfo*)self, __signerInfo);
        return self;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool Matches(__FindSignatureBySigner* self, X509Certificate* cer)
    {
        // The names are compared first. The serial numbers are read and compared only when the
        // names are equal, and both must agree for a match.
        Name* certificateName = gwv(gze(cer));
        Name* issuerName = gwj((IssuerAndSN*)self);
        if (gvc(certificateName, issuerName))
        {
            PKIInteger* certificateSerial = gwu(gze(cer));
            PKIInteger* serialNumber = gwi((IssuerAndSN*)self);
            if (gwr(certificateSerial, serialNumber))
            {
                return true;
            }
        }
        return false;
    }

    internal static unsafe __FindSignatureBySigner* Construct(__FindSignatureBySigner* self, IssuerAndSN* __find_param)
    {
        // The issuer and serial pair is copied into self with gwe and released with gwf.
        gwe((IssuerAndSN*)self, __find_param);
        return self;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool Matches(__FindIssuerAndSN* self, X509Certificate* cer)
    {
        // The blob reached from the certificate through gze, gwx and gyh is compared with the
        // stored blob using gxn.
        return gxn(gyh(gwx(gze(cer))), (Blob*)self);
    }

    internal static unsafe __FindIssuerAndSN* Construct(__FindIssuerAndSN* self, Blob* __find_param)
    {
        // The search blob is copied with gxi and released with gxk in the matching Destroy.
        gxi((Blob*)self, __find_param);
        return self;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool Matches(KeyIdentifier* self, X509Certificate* cer_item)
    {
        // A candidate matches when the gzf blobs of the stored certificate and of cer_item compare
        // equal with gxn.
        Blob* ownPublicKey = gzf((X509Certificate*)self);
        Blob* publicKey = gzf(cer_item);
        return gxn(ownPublicKey, publicKey);
    }

    internal static unsafe KeyIdentifier* Construct(KeyIdentifier* self, X509Certificate* __cer)
    {
        // The certificate is copied into self with gzb, and Destroy releases it with gzc.
        gzb((X509Certificate*)self, __cer);
        return self;
    }

    internal static unsafe void Destroy(DigestFromSignatureAlgorithm* self)
    {
        gyp((AlgorithmID*)self);
    }

    internal static unsafe void Destroy(SignerFromSignature* self)
    {
        gzi((SignerInfo*)self);
    }

    internal static unsafe void Destroy(__FindSignatureBySigner* self)
    {
        gwf((IssuerAndSN*)self);
    }

    internal static unsafe void Destroy(__FindIssuerAndSN* self)
    {
        gxk((Blob*)self);
    }

    internal static unsafe void Destroy(KeyIdentifier* self)
    {
        gzc((X509Certificate*)self);
    }

    internal static unsafe DigestFromSignatureAlgorithm* Copy(DigestFromSignatureAlgorithm* self, DigestFromSignatureAlgorithm* other)
    {
        // Copy uses the same gyo routine as Construct, so a copied match object holds its own
        // algorithm.
        gyo((AlgorithmID*)self, (AlgorithmID*)other);
        return self;
    }

    internal static unsafe SignerFromSignature* Copy(SignerFromSignature* self, SignerFromSignature* other)
    {
        gzh((SignerInfo*)self, (SignerInfo*)other);
        return self;
    }

    internal static unsafe __FindSignatureBySigner* Copy(__FindSignatureBySigner* self, __FindSignatureBySigner* other)
    {
        gwe((IssuerAndSN*)self, (IssuerAndSN*)other);
        return self;
    }

    internal static unsafe __FindIssuerAndSN* Copy(__FindIssuerAndSN* self, __FindIssuerAndSN* other)
    {
        gxi((Blob*)self, (Blob*)other);
        return self;
    }

    internal static unsafe KeyIdentifier* Copy(KeyIdentifier* self, KeyIdentifier* other)
    {
        gzb((X509Certificate*)self, (X509Certificate*)other);
        return self;
    }

    internal static unsafe void Destroy(std.md* self)
    {
        // Only the member at offset 80 is released, first with dcn and then with gsu.
        std.md* member = (std.md*)((byte*)self + 80);
        dcn(member);
        gsu((std.oy*)member);
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasValue(std.mf* self)
    {
        int hasValue;
        // A non-zero first word means a value is present.
        if (*(int*)self == 0)
        {
            hasValue = 0;
        }
        else
        {
            hasValue = 1;
        }
        return hasValue != 0;
    }

    internal static unsafe void Destroy(std.mf* self)
    {
        // The word at offset 4 is passed to cza only when it is non-zero, so an empty object
        // releases nothing. The same pattern repeats for mi, mm, ve, mj and vi.
        uint control = (uint)(*(int*)((byte*)self + 4));
        if (control != 0u)
        {
            cza(control);
        }
    }

    internal static unsafe void Destroy(std.mh* self)
    {
    }

    internal static unsafe void ConstructNode(std.lx* self, std.ly* _Val)
    {
        dla(self, _Val);
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasValue(std.mi* self)
    {
        int hasValue;
        if (*(int*)self == 0)
        {
            hasValue = 0;
        }
        else
        {
            hasValue = 1;
        }
        return hasValue != 0;
    }

    internal static unsafe void Destroy(std.mi* self)
    {
        uint control = (uint)(*(int*)((byte*)self + 4));
        if (control != 0u)
        {
            cza(control);
        }
    }

    internal static unsafe IDigest* GetDigest(std.mj* self)
    {
        // The pointer is read from the first word and stays owned by the object.
        return *(IDigest**)self;
    }

    internal static unsafe void Destroy(std.mm* self)
    {
        uint control = (uint)(*(int*)((byte*)self + 4));
        if (control != 0u)
        {
            cza(control);
        }
    }

    internal static unsafe int PutBackFail(std.mn* self, int _Meta)
    {
        // A step back is possible only when the current position from gtg is non-null and lies
        // after the start from gth.
        sbyte* next = gtg((std.ph*)self);
        if (next != null && next > gth((std.ph*)self))
        {
            // Stepping back is allowed when _Meta is -1, when it equals the previous byte, or when
            // bit 2 of the flags at offset 60 is clear. Example: if the previous byte is 'a',
            // _Meta is 'b' and bit 2 is set, the step is refused and -1 is returned.
            if (-1 == _Meta || (sbyte)_Meta == *(next - 1) || (*(int*)((byte*)self + 60) & 2) == 0)
            {
                // The position moves back one step through gtd, and _Meta is then written there
                // unless it is -1.
                gtd((std.ph*)self, -1);
                if (-1 != _Meta)
                {
                    *gtg((std.ph*)self) = (sbyte)_Meta;
                }
                int result;
                // A request of -1 returns 0, so success is never reported as -1. Any other request
                // returns _Meta itself.
                if (_Meta == -1)
                {
                    result = 0;
                }
                else
                {
                    result = _Meta;
                }
                return result;
            }
        }
        return -1;
    }

    internal static unsafe std.nw* Construct(std.nw* self)
    {
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        return self;
    }

    internal static unsafe RecipientInfo* GetRecipientInfo(std.ny* self)
    {
        // Returns the stored pointer from the first word without taking ownership.
        return *(RecipientInfo**)self;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsLargeString(std.oz* self)
    {
        // True once the int at offset 20 exceeds 15. For example, 15 reads as false and 16 as
        // true.
        return (uint)(*(int*)((byte*)self + 20)) > 15u;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe ATL.ho* Copy(ATL.ho* self, ATL.ho* strSrc)
    {
        // The header sits 16 bytes before the stored pointer. It goes through dgx, and self is set
        // to point 16 bytes past the header that dgx returns.
        ATL.CStringData* data = dgx((ATL.CStringData*)(*(byte**)strSrc - 16));
        *(byte**)self = (byte*)data + 16;
        return self;
    }

    internal static unsafe ushort* GetCharAt(ATL.tq* self, int nIndex)
    {
        // The index must satisfy 0 <= nIndex < length, with the length taken from offset 4. Each
        // element is 2 bytes wide. Example: with length 3, index 2 reads bytes 4 and 5, and index
        // 3 goes to cuu.
        if (nIndex >= 0 && nIndex < *(int*)((byte*)self + 4))
        {
            return (ushort*)(*(byte**)self + nIndex * 2);
        }
        // If cuu returns, the caller receives null and must not dereference it.
        cuu(-2147483637);
        return null;
    }

    internal static unsafe void FreeBuffer(ATL.tq* self)
    {
        uint buffer = (uint)(*(int*)self);
        if (buffer != 0u)
        {
            // The buffer is freed only when it is non-null. The length and the field at offset 8
            // are zeroed in every case, leaving the same state Construct creates.
            free(buffer);
            *(int*)self = 0;
        }
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
    }

    internal static unsafe int GetLength(ATL.tq* self)
    {
        return *(int*)((byte*)self + 4);
    }

    internal static unsafe ATL.tq* Construct(ATL.tq* self)
    {
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        return self;
    }

    internal static unsafe void Destroy(std.ug* self)
    {
    }

    internal static unsafe void Destroy(std.uh* self)
    {
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsEmpty(std.dp* self)
    {
        // Emptiness and size both come from the int at offset 16.
        return *(int*)((byte*)self + 16) == 0;
    }

    internal static unsafe uint GetSize(std.dp* self)
    {
        return (uint)(*(int*)((byte*)self + 16));
    }

    internal static unsafe std.dp* Assign(std.dp* self, sbyte* _Ptr)
    {
        // Counts bytes up to the terminating zero and passes the pointer and that length to dfh.
        // Example: a buffer holding 'a', 'b', 'c' then 0 gives length 3, and a zero first byte
        // gives 0. _Ptr must not be null.
        sbyte* end = _Ptr;
        if (*_Ptr != 0)
        {
            do
            {
                end = end + 1;
            }
            while (*end != 0);
        }
        int length = (int)(end - _Ptr);
        return dfh(self, _Ptr, (uint)length);
    }

    internal static unsafe void Destroy(std.ui* self)
    {
    }

    internal static unsafe void Destroy(std.oz* self)
    {
    }

    internal static unsafe std.dp* Assign(std.dp* self, std.dp* _Right)
    {
        // Self-assignment returns at once, before dff runs on self, so the source is never cleared
        // before being read.
        if (self == _Right)
        {
            return self;
        }
        dff(self);
        dfj(self, _Right);
        return self;
    }

    internal static unsafe std.uj* GetStorage(std.uj* self)
    {
        return self;
    }

    internal static unsafe sbyte* Identity(sbyte* _Val)
    {
        return _Val;
    }

    internal static unsafe long GetTotal(std.mo* self)
    {
        // Adds the 64-bit values at offset 8 and offset 0.
        return *(long*)((byte*)self + 8) + *(long*)self;
    }

    internal static unsafe void Destroy(std.ve* self)
    {
        uint control = (uint)(*(int*)((byte*)self + 4));
        if (control != 0u)
        {
            cza(control);
        }
    }

    internal static unsafe ICipher* GetCipher(std.ve* self)
    {
        return *(ICipher**)self;
    }

    internal static unsafe std.dp* AsString(std.vf* _Obj)
    {
        return (std.dp*)_Obj;
    }

    internal static unsafe X509Certificate* AsCertificate(std.vf* _Obj)
    {
        return (X509Certificate*)_Obj;
    }

    internal static unsafe void Visit(std.bb.__l3.vh* self, std.fb _Ref)
    {
    }

    internal static unsafe void Destroy(std.vf* self)
    {
    }

    internal static unsafe void Destroy(std.mj* self)
    {
        uint control = (uint)(*(int*)((byte*)self + 4));
        if (control != 0u)
        {
            cza(control);
        }
    }

    internal static unsafe void Destroy(std.vi* self)
    {
        uint control = (uint)(*(int*)((byte*)self + 4));
        if (control != 0u)
        {
            cza(control);
        }
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.ur* Copy(std.ur* self, std.ur* _Right)
    {
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        std.ur* last = (std.ur*)((byte*)_Right + 4);
        dlv(self, (uint)((*(int*)last - *(int*)_Right) / 376), (BasicOCSPResponse**)_Right, (BasicOCSPResponse**)last);
        return self;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.us* Copy(std.us* self, std.us* _Right)
    {
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        std.us* last = (std.us*)((byte*)_Right + 4);
        dly(self, (uint)((*(int*)last - *(int*)_Right) >> 3), (std.mm**)_Right, (std.mm**)last);
        return self;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.ut* Copy(std.ut* self, std.ut* _Right)
    {
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        std.ut* last = (std.ut*)((byte*)_Right + 4);
        dmc(self, (uint)((*(int*)last - *(int*)_Right) / 756), (SignerInfo**)_Right, (SignerInfo**)last);
        return self;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.uu* Copy(std.uu* self, std.uu* _Right)
    {
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        std.uu* last = (std.uu*)((byte*)_Right + 4);
        dmf(self, (uint)((*(int*)last - *(int*)_Right) / 1204), (X509Certificate**)_Right, (X509Certificate**)last);
        return self;
    }

    internal static unsafe std.wg* Construct(std.wg* self, AlgorithmID* algorithm, std._Container_base0* container)
    {
        *(AlgorithmID**)self = algorithm;
        return self;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.uv* Copy(std.uv* self, std.uv* _Right)
    {
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        std.uv* last = (std.uv*)((byte*)_Right + 4);
        dml(self, (uint)((*(int*)last - *(int*)_Right) / 308), (AlgorithmID**)_Right, (AlgorithmID**)last);
        return self;
    }

    internal static unsafe ATL.CStringData* GetData(ATL.sb* self)
    {
        // The stored pointer points 16 bytes into the header, so the header is found by stepping
        // back 16 bytes.
        return (ATL.CStringData*)(*(byte**)self - 16);
    }

    internal static unsafe void Attach(ATL.sb* self, ATL.CStringData* pData)
    {
        *(byte**)self = (byte*)pData + 16;
    }

    internal static unsafe void Release(ATL.sb* self)
    {
        // The header in front of the stored pointer is handed to cxx. Self keeps its pointer
        // unchanged.
        cxx((ATL.CStringData*)(*(byte**)self - 16));
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe ATL.sb* Copy(ATL.sb* self, ATL.sb* strSrc)
    {
        // The source header goes through dgx, and self ends up pointing at the character data of
        // the header that dgx returns.
        ATL.CStringData* data = (ATL.CStringData*)(*(byte**)strSrc - 16);
        *(byte**)self = (byte*)dgx(data) + 16;
        return self;
    }

    internal static unsafe std.wj* GetStorage(std.gc* self)
    {
        return (std.wj*)self;
    }

    internal static unsafe void Tidy(std.gc* self)
    {
        *(int*)((byte*)self + 16) = 0;
        *(int*)((byte*)self + 20) = 7;
        *(short*)self = 0;
    }

    internal static unsafe void Destroy(std.uh._Bxty* self)
    {
    }

    internal static unsafe std.uj* GetStorage(std.dp* self)
    {
        return (std.uj*)self;
    }

    internal static unsafe std.uj* GetConstStorage(std.dp* self)
    {
        return (std.uj*)self;
    }

    internal static unsafe void Tidy(std.dp* self)
    {
        *(int*)((byte*)self + 16) = 0;
        *(int*)((byte*)self + 20) = 15;
        *(sbyte*)self = 0;
    }

    internal static unsafe std.dp* Construct(std.dp* self, sbyte* _Ptr)
    {
        // Same byte count as Assign(std.dp*, sbyte*): scanning to the first zero byte gives the
        // length passed to dfh. A null _Ptr is not allowed.
        sbyte* end = _Ptr;
        if (*_Ptr != 0)
        {
            do
            {
                end = end + 1;
            }
            while (*end != 0);
        }
        int length = (int)(end - _Ptr);
        return dfh(self, _Ptr, (uint)length);
    }
}
