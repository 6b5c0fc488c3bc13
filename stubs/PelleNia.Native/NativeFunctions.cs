// Stand-in for the native engine of PelleNia: the functions that PelleNia's files call, declared so
// that those files compile as they stand. Containers, strings and sessions of the engine do not
// exist here, so they report empty or absent and their release does nothing; no crypto is done.
// Memory (new/delete) and the conversion of times to and from SYSTEMTIME are real, because the
// managed classes keep their data in them (CTimeStamp).
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    // --- memory and time ---------------------------------------------------------------------

    internal static unsafe void* @new(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    internal static unsafe void delete(void* pointer, uint size)
    {
        if (pointer != null)
            Marshal.FreeHGlobal((IntPtr)pointer);
    }

    internal static unsafe void free(uint buffer)
    {
    }

    /// <summary>
    /// Out-of-range times make DateTime.FromOADate throw in this stub, where the Windows function
    /// returns 0 (FALSE) instead.
    /// </summary>
    internal static unsafe int VariantTimeToSystemTime(double time, _SYSTEMTIME* systemTime)
    {
        if (systemTime == null)
            return 0;

        var value = DateTime.FromOADate(time);
        systemTime->wYear = (ushort)value.Year;
        systemTime->wMonth = (ushort)value.Month;
        systemTime->wDayOfWeek = (ushort)value.DayOfWeek;
        systemTime->wDay = (ushort)value.Day;
        systemTime->wHour = (ushort)value.Hour;
        systemTime->wMinute = (ushort)value.Minute;
        systemTime->wSecond = (ushort)value.Second;
        systemTime->wMilliseconds = (ushort)value.Millisecond;
        return 1;
    }

    /// <summary>
    /// This stub checks no pointer, and invalid fields make the DateTime constructor throw, where
    /// the Windows function returns 0 (FALSE).
    /// </summary>
    internal static unsafe int SystemTimeToVariantTime(_SYSTEMTIME* systemTime, double* time)
    {
        *time = new DateTime(systemTime->wYear, systemTime->wMonth, systemTime->wDay, systemTime->wHour,
            systemTime->wMinute, systemTime->wSecond, systemTime->wMilliseconds).ToOADate();
        return 1;
    }

    // --- the user context (CPKIContext): 140 bytes, its strings kept as handles -------------

    private static readonly System.Collections.Generic.List<IntPtr> Strings = new System.Collections.Generic.List<IntPtr> { IntPtr.Zero };

    /// <summary>
    /// A new context with its three paths (offsets 12, 16 and 20) and every flag off.
    /// </summary>
    internal static unsafe PelleNia.CPKIContext CreateContext(string pathToStore, string ocspQuery, string tspQuery)
    {
        var context = (byte*)@new(140U);
        for (var i = 0; i < 140; i++)
            context[i] = 0;
        SetString((utils.String*)(context + 12), pathToStore);
        SetString((utils.String*)(context + 16), ocspQuery);
        SetString((utils.String*)(context + 20), tspQuery);
        return new PelleNia.CPKIContext { m_context = (CUserContext*)context };
    }

    private static unsafe void SetString(utils.String* value, string text)
    {
        lock (Strings)
        {
            Strings.Add(text == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(text));
            value->handle = Strings.Count - 1;
        }
    }

    internal static unsafe sbyte* gpg(utils.String* value)
    {
        lock (Strings)
        {
            return (sbyte*)Strings[value->handle];
        }
    }

    /// <summary>
    /// The signature algorithm the context sets: Kupyna (DSTU 7564) when offset 136 asks for it,
    /// else GOST 34.311.
    /// </summary>
    internal static unsafe sbyte* hdt(CUserContext* context)
    {
        return (sbyte*)(*((byte*)context + 136) != 0 ? Dstu7564Name : Gost34311Name);
    }

    private static readonly IntPtr Gost34311Name = Marshal.StringToHGlobalAnsi("DSTU4145-GOST34311");
    private static readonly IntPtr Dstu7564Name = Marshal.StringToHGlobalAnsi("DSTU4145-DSTU7564");

    // --- usages: the native names of the readable mapping in Module1 ---------------------------

    internal static int dao(PelleNia.UsageTypes usage)
    {
        return KeyUsageFlagsFromUsageType(usage);
    }

    internal static int dap(int flags)
    {
        return (int)UsageTypeFromKeyUsageFlags(flags);
    }

    // --- engine containers: absent, so empty ----------------------------------------------------

    internal static unsafe uint gtz(me* list) { return 0; }
    internal static unsafe X509Certificate* hky(me* list, uint index) { return null; }
    internal static unsafe X509Certificate* hbx(me* list, uint index) { return null; }
    internal static unsafe me* gsi(me* list) { return list; }
    internal static unsafe void gse(me* list, X509Certificate* certificate) { }
    internal static unsafe void gsh(me* list) { }
    internal static unsafe uint gzo(aqh* list) { return 0; }
    internal static unsafe void* hdy(aqh* list, uint index) { return null; }
    internal static unsafe void gzp(aqh* list) { }
    internal static unsafe void hho(aqh* list, aqh* range) { }
    internal static unsafe byte[] Blob2BA(Blob* blob) { return blob == null ? null : new byte[0]; }
    internal static unsafe void gxj(Blob* target, Blob* source) { }
    internal static unsafe void gpk(CUserContext* context) { }
    internal static unsafe void hhd(CUserContext* target, CUserContext* source) { }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool hgk(op* table) { return true; }
    internal static unsafe void hgl(op* table) { }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool hce(Session* session) { return false; }
    internal static unsafe void hcu(HashDataIt* hash, void* key) { }
    internal static unsafe void hcv(HashDataIt* hash, X509Certificate* certificate) { }
    internal static unsafe void release_extensions(pki.IPKIExtensions* extensions) { }

    // --- engine structures used by Module1's own helpers -----------------------------------------

    internal static unsafe void* gze(void* certificate) { return null; }
    internal static unsafe void* gwx(void* value) { return null; }
    internal static unsafe Blob* gyh(void* value) { return null; }
    internal static unsafe Name* gwv(void* value) { return null; }
    internal static unsafe PKIInteger* gwu(void* value) { return null; }
    internal static unsafe Name* gwj(IssuerAndSN* value) { return null; }
    internal static unsafe PKIInteger* gwi(IssuerAndSN* value) { return null; }
    internal static unsafe Blob* gzl(SignerInfo* signer) { return null; }
    internal static unsafe Blob* gzf(X509Certificate* certificate) { return null; }
    internal static unsafe OID* gyr(AlgorithmID* algorithm) { return null; }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool gxn(void* first, void* second) { return first == second; }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool gvc(void* first, void* second) { return first == second; }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool gwr(void* first, void* second) { return first == second; }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool gwp(void* first, void* second) { return first == second; }
    internal static unsafe void gzh(void* target, void* source) { }
    internal static unsafe void gzb(void* target, void* source) { }
    internal static unsafe void gyo(void* target, void* source) { }
    internal static unsafe void gxi(void* target, void* source) { }
    internal static unsafe void gwe(void* target, void* source) { }
    internal static unsafe void gzi(void* value) { }
    internal static unsafe void gzc(void* value) { }
    internal static unsafe void gyp(void* value) { }
    internal static unsafe void gxk(void* value) { }
    internal static unsafe void gwf(void* value) { }
    internal static unsafe void dlv(void* target, uint count, void* first, void* last) { }
    internal static unsafe void dly(void* target, uint count, void* first, void* last) { }
    internal static unsafe void dmc(void* target, uint count, void* first, void* last) { }
    internal static unsafe void dmf(void* target, uint count, void* first, void* last) { }
    internal static unsafe void dml(void* target, uint count, void* first, void* last) { }

    // --- the C++ and ATL runtime -----------------------------------------------------------------

    internal static void cza(uint control) { }
    internal static void cuu(int hr) { throw new COMException(null, hr); }
    internal static void cyc() { }
    internal static void cxf() { }
    internal static unsafe void cxx(ATL.CStringData* data) { }
    internal static unsafe ATL.CStringData* dgx(ATL.CStringData* data) { return data; }
    internal static unsafe void gsw(std.jx* value, uint add, std.memory_order order) { }
    internal static unsafe sbyte* gtg(std.ph* buffer) { return null; }
    internal static unsafe sbyte* gth(std.ph* buffer) { return null; }
    internal static unsafe void gtd(std.ph* buffer, int offset) { }
    internal static unsafe void gsu(std.oy* value) { }
    internal static unsafe void dcn(std.md* value) { }
    internal static unsafe void dla(std.lx* node, std.ly* value) { }
    internal static unsafe T* dfh<T>(T* self, sbyte* text, uint length) where T : unmanaged { return self; }
    internal static unsafe void dff(void* self) { }
    internal static unsafe void dfj(void* self, void* other) { }
    internal static unsafe int gos(_RTL_CRITICAL_SECTION* section, uint spin, uint flags) { return 1; }
    internal static unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* section) { }
    /// <summary>
    /// Always 0 in this stub; the Windows function returns the calling thread's last error code.
    /// </summary>
    internal static uint GetLastError() { return 0; }
    /// <summary>
    /// The heap and the flags are ignored in this stub, so HEAP_ZERO_MEMORY does not zero the block
    /// as Windows HeapAlloc does.
    /// </summary>
    internal static unsafe void* HeapAlloc(void* heap, uint flags, uint size) { return @new(size); }
    internal static unsafe int HeapFree(void* heap, uint flags, void* pointer) { delete(pointer, 0); return 1; }
    /// <summary>
    /// Always 0 in this stub; Windows HeapSize returns the size of the block.
    /// </summary>
    internal static unsafe uint HeapSize(void* heap, uint flags, void* pointer) { return 0; }
    /// <summary>
    /// Always 0 in this stub, where Windows gives the string's length in bytes.
    /// </summary>
    internal static uint SysStringByteLen(uint bstr) { return 0; }
    /// <summary>
    /// Gives null without allocating, unlike Windows, which returns a new BSTR of the given byte
    /// length.
    /// </summary>
    internal static unsafe char* SysAllocStringByteLen(int source, uint length) { return null; }
    internal static void SysFreeString(int bstr) { }
    /// <summary>
    /// Returns 0 (S_OK) without copying anything, unlike Windows VariantCopy, which copies the
    /// source into the target.
    /// </summary>
    internal static unsafe int VariantCopy(tagVARIANT* target, tagVARIANT* source) { return 0; }
    internal static unsafe int _atexit_m(delegate*<void> function) { return 0; }
    internal static unsafe int __std_type_info_compare(__std_type_info_data* first, __std_type_info_data* second) { return first == second ? 0 : 1; }
    internal static unsafe void __ExceptionPtrDestroy(void* pointer) { }
    internal static unsafe void __ExceptionPtrCopy(void* target, void* source) { }
}
