// Stand-in for the native engine of PelleNia (the C++ half of the wrapper, which is not in the
// repository): its types, declared as opaque structs so that PelleNia's files compile as they stand.
// They carry no data and no crypto; the managed PelleNia types do the work.
#pragma warning disable 0169

internal struct _SYSTEMTIME
{
    public ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
}

internal struct type_info { }
internal struct __std_type_info_data { }
/// <summary>
/// Empty in this stub, unlike the Windows critical section structure, which holds the lock count,
/// recursion count, owning thread and spin count. Its size here is therefore not the native one.
/// </summary>
internal struct _RTL_CRITICAL_SECTION { }
internal struct HINSTANCE__ { }
internal struct HKEY__ { }
internal struct tagVARIANT { }
internal struct PKIInteger { }
internal struct Name { }
internal struct AlgorithmID { }
internal struct OID { }
internal struct SignerInfo { }
internal struct IssuerAndSN { }
internal struct X509Certificate { }
internal struct Blob { }
internal struct IDigest { }
internal struct RecipientInfo { }
internal struct ICipher { }
internal struct BasicOCSPResponse { }
internal struct GOST28147 { }
internal struct CUserContext { }
internal struct HashDataIt { }
internal struct IBaseServerSession { }
internal struct Session { }
internal struct ClientSession { }
internal struct me { }
internal struct aqh { }
internal struct op { }

namespace std
{
    internal struct _Container_base0 { }
    internal struct _Fake_allocator { }
    internal struct _Fake_proxy_ptr_impl { }
    internal struct _Iterator_base0 { }
    internal struct _Iterator_base12 { }
    internal struct _Ref_count_base { }
    internal struct _Stop_state { }
    internal struct dl { }
    internal struct dp { }
    internal struct exception_ptr { }
    internal struct fb { }
    internal struct gb { }
    internal struct gc { }
    internal struct jx { }
    internal struct lx { }
    internal struct ly { }
    internal struct md { }
    internal struct mf { }
    internal struct mh { }
    internal struct mi { }
    internal struct mj { }
    internal struct mm { }
    internal struct mn { }
    internal struct mo { }
    internal struct nw { }
    internal struct ny { }
    internal struct oy { }
    internal struct oz { }
    internal struct ph { }
    internal struct stop_source { }
    internal struct stop_token { }
    internal struct ug { }
    internal struct ui { }
    internal struct uj { }
    internal struct ur { }
    internal struct us { }
    internal struct ut { }
    internal struct uu { }
    internal struct uv { }
    internal struct ve { }
    internal struct vf { }
    internal struct vi { }
    internal struct wg { }
    internal struct wj { }
    internal struct uh { internal struct _Bxty { } }
    internal enum memory_order { relaxed, consume, acquire, release, acq_rel, seq_cst }
}

namespace std.bb.__l3
{
    internal struct vh { }
}

namespace ATL
{
    internal struct CAtlBaseModule { }
    internal struct CAtlException { }
    internal struct CAtlReleaseManagedClassFactories { }
    internal struct CAtlStringMgr { }
    internal struct CAtlTransactionManager { }
    internal struct CComBSTR { }
    internal struct CComCriticalSection { }
    internal struct CComVariant { }
    internal struct CFileTimeSpan { }
    internal struct CHandle { }
    internal struct CNilStringData { }
    internal struct CRegKey { }
    internal struct CStringData { }
    internal struct CWin32Heap { }
    internal struct IAtlStringMgr { }
    internal struct _ATL_WIN_MODULE70 { }
    internal struct ho { }
    internal struct sb { }
    internal struct tq { }
    internal struct CComTypeInfoHolder { internal struct stringdispid { } }
}

namespace ATL.ATLImplementationDetails
{
    internal struct CAtlStringMgrStaticInitializer { }
}

namespace OblaNoCommon.au.__l18
{
    internal struct lo { }
}

namespace OblaNoCommon.au.__l26
{
    internal struct lq { }
}

namespace OblaNoCommon.au.__l37
{
    internal struct lr { }
}

namespace OblaNoCommon.au.__l41
{
    internal struct ls { }
}

namespace OblaNoCommon.au.__l47
{
    internal struct lt { }
}

namespace ar
{
    internal struct __clr_placement_new_t { }
}

namespace pki
{
    internal struct IPKIExtensions { }
}

namespace nki
{
    public struct INKIManager { }
}

namespace utils
{
    /// <summary>
    /// A string of the engine's context: a handle (0 = none) to text the stand-in keeps.
    /// </summary>
    internal struct String
    {
        internal int handle;
    }
}
