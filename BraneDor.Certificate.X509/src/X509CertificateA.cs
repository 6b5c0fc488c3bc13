/*
 * Wraps an X509Certificate2 and exposes its subject, issuer, validity, key usage and selected
 * extension values as properties. Extension getters find an extension by OID through
 * GetX509Extension, parse its raw bytes with AsnStructureParser and walk the node tree. Subject
 * and issuer names are decoded with semicolons and split by Split into dictionaries with lowercase
 * keys. Extension results are cached in nullable fields on first read, and most extension getters
 * catch any failure and cache an empty string or DateTime.MinValue instead. A certificate must be
 * supplied through a constructor, Parent or Load before any property is read.
 */
using BraneDor.AsnParser;
using BraneDor.Certificate.Enum;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BraneDor.Certificate.X509
{
    public class X509CertificateA : ICertificateInfo
    {
        /// <summary>
        /// A null cache field means the value has not been computed yet. After the first read, a
        /// getter stores either the value or string.Empty, so later reads skip parsing. Nothing
        /// clears these fields when Load or Parent replaces the certificate.
        /// </summary>
        private string _adress = null;
        /// <summary>
        /// Scratch parser: every extension getter overwrites it with a fresh parser and reads it
        /// only within that call.
        /// </summary>
        private AsnStructureParser _asnParser = null;
        private X509Certificate2 _certificate = null;
        private string _crl = null;
        private string _deltaCrl = null;
        private string _dnsName = null;
        private string _drfo = null;
        private string _edrpou = null;
        private string _email = null;
        private string _extKeyUsage = null;
        /// <summary>
        /// Nullable so that null can mean not yet computed, separate from a cached false.
        /// </summary>
        private bool? _isEndUser = null;
        private bool? _isSeal = null;
        /// <summary>
        /// Filled by Split, with keys lowercased. The subject dictionary is shared by DrfoCode,
        /// EdrpouCode and GetSubjectElement.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> _issuerName = null;
        private string _keyIdentifier = null;
        private string _issuerKeyIdentifier = null;
        private string _keyUsage = null;
        private string _ocsp = null;
        private string _phone = null;
        private DateTime? _privateKeyBegin = null;
        private DateTime? _privateKeyEnd = null;
        private System.Collections.Generic.Dictionary<string, string> _subjectName = null;
        private string _tsp = null;

        /// <summary>
        /// Leaves _certificate null, so Load (as NewInstance does) must run before any property is
        /// read.
        /// </summary>
        public X509CertificateA()
        {
        }

        public X509CertificateA(object parent)
        {
            // A non-X509Certificate2 argument throws InvalidCastException; null is accepted and
            // fails later on first use.
            _certificate = (X509Certificate2)parent;
        }

        public object Parent
        {
            get { return _certificate; }
            // Same cast rule as the constructor; values cached from an earlier certificate stay in
            // place.
            set { _certificate = (X509Certificate2)value; }
        }

        public string Serial
        {
            get { return _certificate.SerialNumber; }
        }

        public string KeyIdentifier
        {
            get
            {
                if (_keyIdentifier != null)
                    return _keyIdentifier;
                try
                {
                    // A missing extension makes ext null, so ext.RawData throws; the catch then
                    // caches string.Empty.
                    var ext = GetX509Extension("2.5.29.14");
                    _asnParser = new AsnStructureParser(ext.RawData);
                    return _keyIdentifier = _asnParser.RootNode.DataString;
                }
                catch
                {
                    return _keyIdentifier = string.Empty;
                }
            }
        }

        public DateTime UsagePeriodBegin
        {
            get { return _certificate.NotBefore; }
        }

        public DateTime UsagePeriodEnd
        {
            get { return _certificate.NotAfter; }
        }

        public DateTime PrivateKeyUsagePeriodBegin
        {
            get
            {
                if (_privateKeyBegin == null)
                {
                    try
                    {
                        // The extension is read as two children, begin at index 0 and end at index
                        // 1, each holding its time one level deeper. A missing extension, a
                        // missing child or unparsable text all end as DateTime.MinValue. That
                        // value is cached, so the parse is not retried.
                        var extKeyUsage = GetX509Extension("2.5.29.16");
                        _asnParser = new AsnStructureParser(extKeyUsage.RawData);
                        var node = _asnParser.RootNode.GetChildNode(0).GetChildNode(0);

                        _privateKeyBegin = GetDateTime(node.DataString);
                    }
                    catch
                    {
                        _privateKeyBegin = DateTime.MinValue;
                    }
                }
                return _privateKeyBegin.Value;
            }
        }

        public DateTime PrivateKeyUsagePeriodEnd
        {
            get
            {
                if (_privateKeyEnd == null)
                {
                    try
                    {
                        var extKeyUsage = GetX509Extension("2.5.29.16");
                        _asnParser = new AsnStructureParser(extKeyUsage.RawData);
                        // Same walk as PrivateKeyUsagePeriodBegin, but it takes the second child.
                        var node = _asnParser.RootNode.GetChildNode(1).GetChildNode(0);

                        _privateKeyEnd = GetDateTime(node.DataString);
                    }
                    catch
                    {
                        _privateKeyEnd = DateTime.MinValue;
                    }
                }
                return _privateKeyEnd.Value;
            }
        }

        public string DrfoCode
        {
            get
            {
                if (_drfo != null)
                    return _drfo;
                try
                {
                    var ext = GetX509Extension("2.5.29.9");
                    if (ext != null)
                    {
                        _asnParser = new AsnStructureParser(ext.RawData);
                        // The value is taken from the last child of the found node's parent, not
                        // from the OID node itself.
                        var node = _asnParser.RootNode.GetNodeByOid("1.2.804.2.1.1.1.11.1.4.1.1");
                        if (node != null)
                            return _drfo = node.ParentNode.GetLastChildNode().DataString;
                    }

                    if (_subjectName.IsNullOrEmpty())
                        _subjectName = Split(_certificate.SubjectName.Decode(X500DistinguishedNameFlags.UseSemicolons));
                    _drfo = GetDrfo(_subjectName);
                    if (!string.IsNullOrEmpty(_drfo))
                        return _drfo;
                    // Evaluates IsSeal and possibly EdrpouCode, each of which may reparse and
                    // replace _asnParser.
                    if (!IsSeal)
                        return _drfo = EdrpouCode;
                    else
                        return _drfo = string.Empty;
                }
                catch
                {
                    return _drfo = string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the text after the six-character "TINUA-" prefix. For example, "TINUA-12345"
        /// gives "12345". A missing key or a different prefix gives an empty string.
        /// </summary>
        private string GetDrfo(System.Collections.Generic.Dictionary<string, string> dictionary)
        {
            if (dictionary.ContainsKey("serialnumber"))
            {
                var result = dictionary["serialnumber"];
                if (result != null && result.StartsWith("TINUA-"))
                    return result.Substring(6);
            }
            return string.Empty;
        }

        public string EdrpouCode
        {
            get
            {
                if (_edrpou != null)
                    return _edrpou;
                try
                {
                    // Same extension-then-subject lookup as DrfoCode, but with its own OID and no
                    // further fallback.
                    var ext = GetX509Extension("2.5.29.9");
                    if (ext != null)
                    {
                        _asnParser = new AsnStructureParser(ext.RawData);
                        var node = _asnParser.RootNode.GetNodeByOid("1.2.804.2.1.1.1.11.1.4.2.1");
                        if (node != null)
                            return _edrpou = node.ParentNode.GetLastChildNode().DataString;
                    }

                    if (_subjectName.IsNullOrEmpty())
                        _subjectName = Split(_certificate.SubjectName.Decode(X500DistinguishedNameFlags.UseSemicolons));
                    _edrpou = GetEdrpou(_subjectName);
                    if (!string.IsNullOrEmpty(_edrpou))
                        return _edrpou;

                    return _edrpou = string.Empty;
                }
                catch
                {
                    return _edrpou = string.Empty;
                }
            }
        }

        private string GetEdrpou(System.Collections.Generic.Dictionary<string, string> dictionary)
        {
            // Three key spellings are tried in order, and the first whose value carries the
            // "NTRUA-" prefix wins. Lookups use lowercase keys because Split lowercases them.
            if (dictionary.ContainsKey("oid.2.5.4.97"))
            {
                var result = dictionary["oid.2.5.4.97"];
                if (result != null && result.StartsWith("NTRUA-"))
                    return result.Substring(6);
            }
            if (dictionary.ContainsKey("2.5.4.97"))
            {
                var result = dictionary["2.5.4.97"];
                if (result != null && result.StartsWith("NTRUA-"))
                    return result.Substring(6);
            }
            if (dictionary.ContainsKey("unknown"))
            {
                var result = dictionary["unknown"];
                if (result != null && result.StartsWith("NTRUA-"))
                    return result.Substring(6);
            }
            return string.Empty;
        }

        public string ExtKeyUsage
        {
            get
            {
                if (_extKeyUsage != null)
                    return _extKeyUsage;
                try
                {
                    // The OID values are joined with ';'; for two usages A and B the result is
                    // "A;B". If the extension lists no usages, Aggregate throws
                    // InvalidOperationException, and the catch turns that into an empty string.
                    var extKeyUsage = _certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault();
                    if (extKeyUsage != null)
                        return _extKeyUsage = extKeyUsage.EnhancedKeyUsages
                            .Cast<System.Security.Cryptography.Oid>().Select(o => o.Value)
                            .Aggregate((o, next) => o + ";" + next);
                    return _extKeyUsage = string.Empty;
                }
                catch
                {
                    return _extKeyUsage = string.Empty;
                }
            }
        }

        public string Address
        {
            get
            {
                if (_adress != null)
                    return _adress;
                try
                {
                    var ext = GetX509Extension("2.5.29.17");
                    _asnParser = new AsnStructureParser(ext.RawData);

                    // If GetNodeByOid finds nothing, .ParentNode throws, and the result is cached
                    // as empty.
                    return _adress = _asnParser.RootNode.GetNodeByOid("1.3.6.1.4.1.19398.1.1.4.2")
                        .ParentNode.GetLastChildNode().DataString;
                }
                catch
                {
                    return _adress = string.Empty;
                }
            }
        }

        public string DnsName
        {
            get
            {
                if (_dnsName != null)
                    return _dnsName;
                try
                {
                    var ext = GetX509Extension("2.5.29.17");
                    _asnParser = new AsnStructureParser(ext.RawData);

                    // Among the root's direct children, it keeps those where GetNodesByTag(6)
                    // finds nothing, then takes the first whose tag prints as hex "82". Its raw
                    // data is decoded as UTF-8. If no child matches, FirstOrDefault returns null,
                    // the dereference throws, and the result becomes empty.
                    return _dnsName = _asnParser.RootNode.ChildNodeList.Where(o => !o.GetNodesByTag(6).Any())
                        .FirstOrDefault(o => o.Tag.ToString("X") == "82")
                        .Data.Utf8GetString();
                }
                catch
                {
                    return _dnsName = string.Empty;
                }
            }
        }

        public string EMailAddress
        {
            get
            {
                if (_email != null)
                    return _email;
                try
                {
                    var ext = GetX509Extension("2.5.29.17");
                    _asnParser = new AsnStructureParser(ext.RawData);

                    // Same selection as DnsName, but matching tag hex "81".
                    return _email = _asnParser.RootNode.ChildNodeList.Where(o => !o.GetNodesByTag(6).Any())
                        .FirstOrDefault(o => o.Tag.ToString("X") == "81")
                        .Data.Utf8GetString();
                }
                catch
                {
                    return _email = string.Empty;
                }
            }
        }

        public string Phone
        {
            get
            {
                if (_phone != null)
                    return _phone;
                try
                {
                    var ext = GetX509Extension("2.5.29.17");
                    _asnParser = new AsnStructureParser(ext.RawData);

                    // Same OID-sibling lookup as Address, with a different OID; a missing node
                    // yields empty.
                    return _phone = _asnParser.RootNode.GetNodeByOid("1.3.6.1.4.1.19398.1.1.4.1")
                        .ParentNode.GetLastChildNode().DataString;
                }
                catch
                {
                    return _phone = string.Empty;
                }
            }
        }

        public bool IsEndUserType
        {
            get
            {
                if (_isEndUser == null)
                {
                    // There is no try here: a parse failure propagates and leaves _isEndUser null,
                    // so the next read tries again.
                    var ext = GetX509Extension("2.5.29.19");
                    if (ext != null)
                    {
                        _asnParser = new AsnStructureParser(ext.RawData);
                        var nodeBasicConstraints = _asnParser.RootNode.GetChildNode(0);
                        // A first basic-constraints child whose DataString is "FF" marks the
                        // certificate as not an end user.
                        if (nodeBasicConstraints != null && nodeBasicConstraints.DataString == "FF")
                            return (bool)(_isEndUser = false);
                    }
                    // ExtKeyUsage never returns null. When it is empty, Split yields one empty
                    // element, which matches none of the three OIDs, so the result is true on
                    // either branch.
                    var arrayExtKeyUsage = ExtKeyUsage.Split(';');

                    if (arrayExtKeyUsage.IsNullOrEmpty())
                        return (bool)(_isEndUser = true);
                    else
                        return (bool)(_isEndUser =
                            !arrayExtKeyUsage.Any(o => o == "1.3.6.1.5.5.7.3.9" ||
                                o == "1.3.6.1.5.5.7.3.8" ||
                                o == "1.3.6.1.4.1.19398.1.1.8.1"));
                }

                return _isEndUser.Value;
            }
        }

        public bool IsSeal
        {
            get
            {
                // Depends on ExtKeyUsage, which catches its own failures, so this getter gets a
                // string to split even when the certificate is unset.
                if (!_isSeal.HasValue)
                    _isSeal = ExtKeyUsage.Split(';').Contains("1.2.804.2.1.1.1.3.9");
                return _isSeal.Value;
            }
        }

        public string Crl
        {
            get
            {
                if (_crl != null)
                    return _crl;
                try
                {
                    // Returns the UTF-8 text of the root's last child's data. A missing extension
                    // or a parse failure caches an empty string.
                    var ext = GetX509Extension("2.5.29.31");
                    _asnParser = new AsnStructureParser(ext.RawData);
                    return _crl = _asnParser.RootNode.GetLastChildNode().Data.Utf8GetString();
                }
                catch
                {
                    return _crl = string.Empty;
                }
            }
        }

        public string DeltaCrl
        {
            get
            {
                if (_deltaCrl != null)
                    return _deltaCrl;
                try
                {
                    // Same last-child extraction as Crl, on extension 2.5.29.46.
                    var ext = GetX509Extension("2.5.29.46");
                    _asnParser = new AsnStructureParser(ext.RawData);
                    return _deltaCrl = _asnParser.RootNode.GetLastChildNode().Data.Utf8GetString();
                }
                catch
                {
                    return _deltaCrl = string.Empty;
                }
            }
        }

        public string OcspAdress
        {
            get
            {
                if (_ocsp != null)
                    return _ocsp;
                try
                {
                    // Same last-child extraction as Crl, on extension 1.3.6.1.5.5.7.1.1.
                    var ext = GetX509Extension("1.3.6.1.5.5.7.1.1");
                    _asnParser = new AsnStructureParser(ext.RawData);
                    return _ocsp = _asnParser.RootNode.GetLastChildNode().Data.Utf8GetString();
                }
                catch
                {
                    return _ocsp = string.Empty;
                }
            }
        }

        public string TspAdress
        {
            get
            {
                if (_tsp != null)
                    return _tsp;
                try
                {
                    // Same last-child extraction as Crl, on extension 1.3.6.1.5.5.7.1.11.
                    var ext = GetX509Extension("1.3.6.1.5.5.7.1.11");
                    _asnParser = new AsnStructureParser(ext.RawData);
                    return _tsp = _asnParser.RootNode.GetLastChildNode().Data.Utf8GetString();
                }
                catch
                {
                    return _tsp = string.Empty;
                }
            }
        }

        public ECertUsageTypes CertUsageTypes
        {
            get
            {
                // _keyUsage is assigned only when the extension exists. Without it the field stays
                // null, so every read searches again and the switch falls to None. This getter has
                // no try, so parse errors propagate.
                if (_keyUsage == null)
                {
                    var ext = _certificate.Extensions.Cast<X509Extension>().FirstOrDefault(o => o is X509KeyUsageExtension);
                    if (ext != null)
                    {
                        _asnParser = new AsnStructureParser(ext.RawData);
                        // Uppercasing makes the hex comparison below independent of the case
                        // DataString uses.
                        _keyUsage = _asnParser.RootNode.GetLastChildNode().DataString.ToUpper();
                    }
                }
                switch (_keyUsage)
                {
                    // Only these exact strings map to a usage. "8" and "08" both give
                    // Encipherment, and any other value, including null, gives None.
                    case "C0":
                        return ECertUsageTypes.DigitalSignature;
                    case "8":
                    case "08":
                        return ECertUsageTypes.Encipherment;
                    case "C8":
                        return ECertUsageTypes.All;
                    default:
                        return ECertUsageTypes.None;
                }
            }
        }

        public string FilePath { get; set; }

        public bool UsageCertificate { get; set; }

        public DateTime TimeStamp { get; set; }

        public void Load(byte[] rawData)
        {
            // Replaces the wrapped certificate but keeps any values already cached from a previous
            // one.
            _certificate = new X509Certificate2(rawData);
        }

        public byte[] ToBytes()
        {
            return _certificate.RawData;
        }

        public string ToBase64String()
        {
            // Calls ToBytes twice, so both calls read _certificate.RawData.
            if (ToBytes() == null)
                return null;
            return ToBytes().ToBase64String();
        }

        public string CommonName
        {
            get
            {
                // false selects the subject name rather than the issuer name.
                return _certificate.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false);
            }
        }

        /// <summary>
        /// Country Name (2 letter code)
        /// </summary>
        public string Country
        {
            get
            {
                // Subject lookups go through GetSubjectElement, which compares keys in lowercase,
                // so "C" matches "c" as stored by Split.
                return GetSubjectElement("C");
            }
        }

        /// <summary>
        /// ім’я (англ. given name)
        /// </summary>
        public string GivenName
        {
            get
            {
                return GetSubjectElement("G");
            }
        }

        /// <summary>
        /// Locality Name — область, місто
        /// </summary>
        public string Locality
        {
            get
            {
                return GetSubjectElement("L");
            }
        }

        public string OrgName
        {
            get
            {
                return GetSubjectElement("O");
            }
        }

        public string OrgUnitName
        {
            get
            {
                return GetSubjectElement("OU");
            }
        }

        public string State
        {
            get
            {
                return GetSubjectElement("S");
            }
        }

        /// <summary>
        /// Полная тема сертификата
        /// </summary>
        public string Subject
        {
            get
            {
                return _certificate.Subject;
            }
        }

        public string SurName
        {
            get
            {
                return GetSubjectElement("SN");
            }
        }

        /// <summary>
        /// титул, звання (англ. title)
        /// </summary>
        public string Title
        {
            get
            {
                return GetSubjectElement("T");
            }
        }

        /// <summary>
        /// Полное имя удостоверяющего центра
        /// </summary>
        public string Issuer
        {
            get
            {
                return _certificate.Issuer;
            }
        }

        public string IssuerSerialNumber
        {
            get
            {
                // Lowercased to "serialnumber" before lookup, matching how Split stores keys.
                return GetIssuerElement("SERIALNUMBER");
            }
        }

        public string IssuerKeyIdentifier
        {
            get
            {
                if (_issuerKeyIdentifier != null)
                    return _issuerKeyIdentifier;
                try
                {
                    // Returns the DataString of the root's first child. A missing extension or
                    // node caches an empty string.
                    var ext = GetX509Extension("2.5.29.35");
                    _asnParser = new AsnStructureParser(ext.RawData);
                    var node = _asnParser.RootNode.GetChildNode(0);
                    return _issuerKeyIdentifier = node.DataString;
                }
                catch
                {
                    return _issuerKeyIdentifier = string.Empty;
                }
            }
        }

        public string IssuerCountry
        {
            get
            {
                return GetIssuerElement("C");
            }
        }

        public string IssuerOrgName
        {
            get
            {
                return GetIssuerElement("O");
            }
        }

        public string IssuerCommonName
        {
            get
            {
                return GetIssuerElement("CN");
            }
        }

        public string IssuerOrgUnitName
        {
            get
            {
                return GetIssuerElement("OU");
            }
        }

        private X509Extension GetX509Extension(string oidValue)
        {
            // Returns the first extension whose OID string matches, or null. Most callers let the
            // following dereference throw and rely on their catch.
            return _certificate.Extensions.Cast<X509Extension>().FirstOrDefault(o => o.Oid.Value == oidValue);
        }

        private string GetSubjectElement(string elementName)
        {
            // The subject is decoded and split only when the shared dictionary is not yet usable,
            // so later lookups reuse it.
            if (_subjectName.IsNullOrEmpty())
                _subjectName = Split(_certificate.SubjectName.Decode(X500DistinguishedNameFlags.UseSemicolons));

            // A missing attribute returns string.Empty rather than throwing.
            if (!_subjectName.ContainsKey(elementName.ToLower()))
                return string.Empty;
            return _subjectName[elementName.ToLower()];
        }

        private string GetIssuerElement(string elementName)
        {
            // The issuer dictionary is filled separately from the subject one, with the same Split
            // rules.
            if (_issuerName.IsNullOrEmpty())
                _issuerName = Split(_certificate.IssuerName.Decode(X500DistinguishedNameFlags.UseSemicolons));

            if (!_issuerName.ContainsKey(elementName.ToLower()))
                return string.Empty;
            return _issuerName[elementName.ToLower()];
        }

        /// <summary>
        /// Parses "key=value" pairs separated by ';' by scanning from the right. Before an '=' is
        /// seen, characters belong to the value; after it they belong to the key, until a ';' ends
        /// the pair. For example, "CN=Test; O=Org" becomes {"o":"Org","cn":"Test"}.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> Split(string s)
        {
            System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();

            // The leading ';' makes the leftmost pair end with a separator, so it is stored like
            // the others.
            s = ";" + s;

            var ck = new System.Collections.Generic.Stack<char>();
            var cv = new System.Collections.Generic.Stack<char>();

            bool fill = false;
            for (int i = s.Length - 1; i >= 0; i--)
            {
                if (s[i] == ';')
                {
                    if (fill)
                    {
                        var sbk = new System.Text.StringBuilder(ck.Count);
                        // Enumerating a Stack yields the last-pushed item first. Because
                        // characters were pushed while walking backwards, they come out in their
                        // original left-to-right order.
                        foreach (var itemKey in ck)
                        {
                            sbk.Append(itemKey);
                        }
                        var sbv = new System.Text.StringBuilder(cv.Count);
                        foreach (var itemValue in cv)
                        {
                            sbv.Append(itemValue);
                        }
                        var text = sbk.ToString().Trim().ToLower();
                        if (!string.IsNullOrEmpty(text))
                            result[sbk.ToString().Trim().ToLower()] = sbv.ToString().Trim();

                        ck.Clear();
                        cv.Clear();
                        fill = false;
                    }
                    else
                    {
                        // A ';' met before that pair's '=' is kept as part of the value rather
                        // than treated as a separator.
                        cv.Push(s[i]);
                    }
                }
                else if (s[i] == '=')
                {
                    fill = true;
                }
                else if (fill)
                {
                    ck.Push(s[i]);
                }
                else
                {
                    cv.Push(s[i]);
                }
            }

            return result;
        }

        private DateTime GetDateTime(string value)
        {
            DateTime result = DateTime.MinValue;
            // Parses with the uk-UA culture and AssumeLocal. When parsing fails, TryParseExact
            // sets result to DateTime.MinValue, which callers treat as missing.
            var culture = System.Globalization.CultureInfo.GetCultureInfo("uk-UA");
            DateTime.TryParseExact(value,
                "yyyyMMddHHmmssZ",
                culture,
                System.Globalization.DateTimeStyles.AssumeLocal, out result);
            return result;
        }

        public static X509CertificateA NewInstance(FileInfo file)
        {
            // Delegates to the string overload using the file's full path.
            return NewInstance(file.FullName);
        }

        public static X509CertificateA NewInstance(string file)
        {
            var result = new X509CertificateA();
            // File.ReadAllBytes throws for a missing or unreadable file, and the constructor in
            // Load throws for bytes that are not a certificate.
            result.Load(File.ReadAllBytes(file));
            return result;
        }
    }
}
