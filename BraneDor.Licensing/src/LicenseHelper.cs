/*
 * Builds, serializes, encrypts, signs and later verifies and reads license records, and checks
 * whether a license covers a given client, date and signature policy. Properties wrap a private
 * License object and create missing nested parts (packet mode, client, policy lists) on first use.
 * Saving runs GetBytes: the Dictionary entries are copied into ParamItems, then the record is
 * serialized, TripleDES-encrypted and passed to the SignInternal subscriber. Loading runs the
 * reverse: the Verify subscriber checks and unwraps the signed bytes, the payload is decrypted
 * with the same key string, and the record is deserialized. Both SignInternal and Verify must have
 * a subscriber before these calls, or they throw.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;
using System.Text;
using System.Configuration;
using BraneDor.Licensing.Enum;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Factory;
using BraneDor.SignaturePolicy.Xml;
using BraneDor.Core.Utilities.Properties;

namespace BraneDor.Licensing
{
    public class LicenseHelper: ILicenseHelper
    {
        /// <summary>
        /// Format used when writing CreationDate; ExpirationDate is written with DateFormat
        /// instead, and both getters accept either form.
        /// </summary>
        private const string CreateDateFormat = "dd-MM-yyyy HH:mm:ss";
        private const string DateFormat = "dd.MM.yyyy HH:mm:ss";

        /// <summary>
        /// Backing record for every property below; Load and CreateLicense replace it as a whole.
        /// </summary>
        private License _license;


        public string Id
        { 
            get 
            { 
                return _license.Id;
            }
            set { _license.Id = value; }
        }

        public ELicenseType LicenseType
        { 
            get 
            {
                return (ELicenseType)_license.Type;
            }
            set 
            { 
                _license.Type = (int)value; 
            }
        }

        public string Publisher
        {
            get
            {
                return _license.Publisher;
            }
            set { _license.Publisher = value; }
        }

        public string Edition
        {
            get
            {
                return _license.Edition;
            }
            set { _license.Edition = value; }
        }

        /// <summary>
        /// Both accepted layouts for parsing stored dates, so a record written with either the
        /// dotted or dashed form reads back; any other layout makes the getters throw
        /// FormatException.
        /// </summary>
        static readonly string[] DateFormats = new string[] { "dd.MM.yyyy HH:mm:ss", "dd-MM-yyyy HH:mm:ss"}; 
        
        public DateTime CreationDate
        {
            get
            {
                return DateTime.ParseExact(_license.CreationDate, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            set
            {
                _license.CreationDate = value.ToString(CreateDateFormat, CultureInfo.InvariantCulture);
            }
        }

        public DateTime ExpirationDate
        {
           get
            {
                return DateTime.ParseExact(_license.ExpirationDate, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            set
            {
                _license.ExpirationDate = value.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
        }

        public EPacketMode PacketMode
        {    
            get
            {
                 // Unlimited is the result when no type is stored or the stored text does not
                 // parse, e.g. "Foo" makes Enum.Parse throw, the catch swallows it, and Unlimited
                 // is returned.
                 var packetMode = EPacketMode.Unlimited;

                // Reading this property also creates an empty packet-mode node, so a later save
                // writes that node even if nothing was set.
                if (_license.PacketMode == null) _license.PacketMode = new LicensePacketMode();

            	try
            	{
            	    if (! _license.PacketMode.Type.IsNullOrEmpty()) 
                        packetMode = (EPacketMode) System.Enum.Parse(typeof(EPacketMode), _license.PacketMode.Type);
                }
            	catch
            	{
            	}

                return packetMode;
            }
            set
            {
                if (_license.PacketMode == null) _license.PacketMode = new LicensePacketMode();
                _license.PacketMode.Type = value.ToString();
            }
        }

        public int ThreadCountLimit
        {
            get
            {
                if (_license.PacketMode == null)
                    _license.PacketMode = new LicensePacketMode();

                return _license.PacketMode.ThreadCountLimit;
            }
            set
            {
                if (_license.PacketMode == null)
                    _license.PacketMode = new LicensePacketMode();

                _license.PacketMode.ThreadCountLimit = value;
            }
        }

        public int DocumentCountLimit
        {
            get
            {
                if (_license.PacketMode == null)
                    _license.PacketMode = new LicensePacketMode();

                return _license.PacketMode.DocumentCountLimit;
            }
            set
            {
                if (_license.PacketMode == null)
                    _license.PacketMode = new LicensePacketMode();

                _license.PacketMode.DocumentCountLimit = value;
            }
        }

        /// <summary>
        /// Free-form name/value pairs; Load fills it from ParamItems and GetBytes writes it back,
        /// so it is the only copy of those pairs while the helper is in use.
        /// </summary>
        public Dictionary<string, string> Dictionary
        {
            get;
            set;
        } 

        public string Names
        {
            get
            {
                // Policy names are joined with line breaks; with no policies the localized text
                // for all policies is returned instead.
                var builder = new StringBuilder();

                var politics = SignaturePolitics.SignaturePolicyCollection;

                if (!politics.IsNullOrEmpty())
                    foreach (var policy in politics)
                    {
                        if (builder.Length > 0)
                            builder.AppendLine();

                        builder.Append(policy.Name);
                    }

                if (builder.Length == 0)
                    builder.Append(Strings.LicenseAllPolitics);

                return builder.ToString();
            }
        }

        public string Status
        {
            get
            {
                // Dates are compared by day only: a license expiring today is still active, and
                // one whose creation day is later than today is reported as early.
                var result = ExpirationDate;

                if (result.Date < DateTime.Today) return Strings.BeOver;
                
                if (CreationDate.Date > DateTime.Today) return Strings.Early;

                return Strings.Active1;
            }
        }

        public FileInfo File
        {
            get;
            private set;
        }


        public LicenseClient Client
        {
            get
            {
                return _license.Client;
            }
            set
            {
                _license.Client = value;
            }
        }

        public string ClientId
        {
            get
            {
                if (_license.Client == null)
                    _license.Client = new LicenseClient();

                return _license.Client.Code;
            }
            set
            {
                if (_license.Client == null)
                    _license.Client = new LicenseClient();

                _license.Client.Code = value;
            }
        }

        public string ClientName
        {
            get
            {
                if (_license.Client == null)
                    _license.Client = new LicenseClient();

                // Falls back to the client code when no name is stored, so a display name is
                // available whenever a code exists.
                if (_license.Client.Name.IsNullOrEmpty()) return _license.Client.Code;

                return _license.Client.Name;
            }
            set
            {
                if (_license.Client == null)
                    _license.Client = new LicenseClient();

                _license.Client.Name = value;
            }
        }

        public string ClientEmail
        {
            get
            {
                if (_license.Client == null)
                    _license.Client = new LicenseClient();

                return _license.Client.Email;
            }
            set
            {
                if (_license.Client == null)
                    _license.Client = new LicenseClient();

                _license.Client.Email = value;
            }
        }

        public string ClientPhone
        {
            get
            {
                if (_license.Client == null)
                    _license.Client = new LicenseClient();

                return _license.Client.Phone;
            }
            set
            {
                if (_license.Client == null)
                    _license.Client = new LicenseClient();

                _license.Client.Phone = value;
            }
        }


        public LicenseSignaturePolitics SignaturePolitics
        {
            get
            {
                // Creates and stores an empty policy set on first read, so callers never get null
                // and the new set becomes part of the saved record.
                return _license.SignaturePolitics ?? (_license.SignaturePolitics = new LicenseSignaturePolitics());
            }
            set
            {
                _license.SignaturePolitics = value;
            }
        }

       
        public List<LicenseSignaturePolicy> SignaturePolicyCollection
        {
            get
            {
                // The getter returns a new list copied from the stored array, so changing the
                // returned list does not change the license; changes must go through the setter.
                if (SignaturePolitics.SignaturePolicyCollection == null)
                    SignaturePolitics.SignaturePolicyCollection = new LicenseSignaturePolicy[0];

                return SignaturePolitics.SignaturePolicyCollection.ToList();
            }
            set
            {
                SignaturePolitics.SignaturePolicyCollection = value.ToArray();
            }
        }

        public LicenseSignaturePolitics TransportPolitics
        {
            get
            {
                return _license.TransportPolitics ?? (_license.TransportPolitics = new LicenseSignaturePolitics());
            }
            set
            {
                _license.TransportPolitics = value;
            }
        }

      
        public List<LicenseSignaturePolicy> TransportPolicyCollection
        {
            get
            {
                if (TransportPolitics.SignaturePolicyCollection == null)
                    TransportPolitics.SignaturePolicyCollection = new LicenseSignaturePolicy[0];

                return TransportPolitics.SignaturePolicyCollection.ToList();
            }
            set
            {
                TransportPolitics.SignaturePolicyCollection = value.ToArray();
            }
        }

        public string SignaturePolicyHashType
        {
            get
            {
                return SignaturePolitics.Type;
            }
            set { SignaturePolitics.Type = value; }
        }

        public List<string> SignaturePolicyHashCollection
        {
            get
            {
                // Collects the stored hash of each signature policy in list order; ValidLicense
                // looks the computed policy hash up in this list.
                return SignaturePolicyCollection?.Select(o => o.Hash).ToList();
            }
        }

        public LicenseHelper()
        {
            // Starts with an empty policy set so a fresh helper can take policies before any load.
            _license = new License() { SignaturePolitics = new LicenseSignaturePolitics() };
            Dictionary = new Dictionary<string, string>();
        }


        public void CreateLicense(string id, ELicenseType type, string clientId, string clientName, DateTime expirationDate)
        {
            // The new record has no policy sets, client or packet mode; the lazy getters create
            // them when first used. Dictionary is not cleared here, so entries set earlier are
            // still written by GetBytes.
            _license = new License();

            Id = id;

            LicenseType = type;

            ClientId = clientId;

            ClientName = clientName;

            ExpirationDate = expirationDate;
        }


        public void CreateLicense(ELicenseType type, string clientId, string clientName, DateTime expirationDate)
        {
            // A new GUID string becomes the license Id.
            CreateLicense(Guid.NewGuid().ToString(), type, clientId, clientName, expirationDate);
        }

        /// <summary>
        /// Rejects a policy without a usable Id, name or hash before it reaches the record; an Id
        /// equal to the empty GUID string counts as missing.
        /// </summary>
        private void AddPolicy(LicenseSignaturePolicy value, bool isTransport)
        {
            if (value == null) throw new ArgumentNullException("value");

            if (value.Id == null || value.Id == Guid.Empty.ToString())
                throw new Exception("Missing signature policy id");

            if(value.Name.IsNullOrEmpty())
                throw new Exception("Missing signature policy name");

            if (value.Hash.IsNullOrEmpty())
                throw new Exception("Missing signature policy hash");

            // Each collection getter returns a copy, so the policy is added to that copy and the
            // result is written back through the setter below; without the write-back the addition
            // would be lost.
            var collection = isTransport ? (TransportPolicyCollection ?? new List<LicenseSignaturePolicy>()) : (SignaturePolicyCollection ?? new List<LicenseSignaturePolicy>());

            collection.Add(value);

            if (isTransport)
                TransportPolicyCollection = collection;
            else
                SignaturePolicyCollection = collection;
        }

        /// <summary>
        /// The policy XML is deserialized into the typed object stored with the license; the hash
        /// is stored as given and not checked against the XML here.
        /// </summary>
        public void AddPolicy(string id, string name, string policy, string hash, bool isTransport)
        {
            var signaturePolicy = new LicenseSignaturePolicy()
            {
                Id = id,
                Name = name,
                Hash = hash,
                SignaturePolicy = policy.Deserialize<SignaturePolicy.Xml.SignaturePolicy>()
            };

            AddPolicy(signaturePolicy, isTransport);
        }


        public void AddPolicy(string id, string name, string policy, bool isTransport)
        {
            // The hash is computed from the policy text through GetHash, so it matches the value
            // ValidLicense later computes for the same policy.
            AddPolicy(id, name, policy, GetHash(policy, "sha256"), isTransport);
        }

        public void AddPolicy(ISignaturePolicy policy, bool isTransport)
        {
            AddPolicy(policy, GetHash(policy, "sha256"), isTransport);
        }

        private void AddPolicy(ISignaturePolicy policy, string hash, bool isTransport)
        {
            AddPolicy(policy.Id.ToString(), policy.Name, policy.ToXml(), hash , isTransport);
        }

        /// <summary>
        /// Loads every file in the directory as a license, with each helper checking signatures
        /// through the supplied verify callback. A file is put aside as faulty if it fails to load,
        /// if it expired more than 14 days before now, or if its non-empty Id repeats one already
        /// accepted, where the first file read wins. Example: a license that expired 20 days ago
        /// fails the check ExpirationDate &lt; now minus 14 days and is rejected. Faulty files are
        /// deleted only when at least one license was accepted.
        /// </summary>
        public static List<LicenseHelper> LoadLicense(string directory, string extension, VerifyDelegate verify)
        {
            var result = new List<LicenseHelper>();

            var dir = new DirectoryInfo(directory);

            var faultFiles = new List<FileInfo>();

            foreach (var file in dir.GetFiles())
            {
                var licenseHelper = new LicenseHelper();
                licenseHelper.Verify += verify;
                
                try
                {
                    // Every file is decrypted with this same fixed key string, so only licenses
                    // saved with that key can load here.
                    licenseHelper.Load(file, extension, "1234567890");
                }
                catch (Exception exc)
                {
                    // A failed load is logged and the loop moves on, so one bad file does not stop
                    // the others.
                    Logger.WriteFatalException("LoadLicense", exc);
                    faultFiles.Add(file);
                    
                    continue;
                }

                if (licenseHelper.ExpirationDate < DateTime.Now.AddDays(-14) || (!licenseHelper.Id.IsNullOrEmpty() && result.Any(licenseInfo => licenseInfo.Id == licenseHelper.Id)))
                {
                    faultFiles.Add(file);
                    continue;
                }

                licenseHelper.File = file;

                result.Add(licenseHelper);
            }

            // Deletion needs at least one good license, so a directory where every file fails
            // keeps its files.
            if (result.Count > 0)
            {
                foreach (var fault in faultFiles)
                {
                    // Delete errors are ignored; such a file stays in place and is skipped again
                    // on the next load.
                    try { fault.Delete(); }
                    catch { }
                }
            }

            return result;
        }

        /// <summary>
        /// Receives the encrypted license bytes and returns the signed bytes that Save writes out.
        /// </summary>
        public delegate byte[] SignInternalDelegate(byte[] data);

        /// <summary>
        /// Checks the signed bytes and returns true with the unwrapped payload in data, or false if
        /// they do not verify.
        /// </summary>
        public delegate bool VerifyDelegate(byte[] signature, string extension, out byte[] data);

        public event SignInternalDelegate SignInternal;

        public event VerifyDelegate Verify;

        public void Load(byte[] value, string extension, string key)
        {
            if(Verify == null) throw new Exception("No subscriber for Verify");

            byte[] buffer;
            // Load stops at this point if verification fails, before any decryption is tried.
            if (!Verify(value, extension, out buffer))
                throw new Exception(Strings.LicenseHelper_BadLicense);

            var buffer2 = Decrypt(buffer, key);

            // The payload is first read as UTF-8 and, if that fails, as UTF-16; a failure in the
            // second attempt reaches the caller.
            try
            {
                _license = buffer2.Deserialize<License>(Encoding.UTF8);
            }
            catch
            {
                _license = buffer2.Deserialize<License>(Encoding.Unicode);
            }

             // Stored pairs are merged into Dictionary by name; a later pair with the same name
             // overwrites an earlier one, and pairs already present but not stored remain.
             if (_license.ParamItems != null)
                foreach (var pair in _license.ParamItems)
                    Dictionary[pair.Name] = pair.Value;

            // Writing the collection back through the setter replaces a null stored array with an
            // empty one.
            SignaturePolicyCollection = _license.SignaturePolitics.SignaturePolicyCollection != null ? _license.SignaturePolitics.SignaturePolicyCollection.ToList() : new List<LicenseSignaturePolicy>();
        }

        public void Load(FileInfo value, string extension, string key)
        {
            if (!value.Exists) throw new FileNotFoundException(value.FullName);

            Load(value.ReadAllBytes(), extension, key);
        }

        public void Load(string value, string extension , string key, Encoding encoding = null)
        {
            if (string.IsNullOrEmpty(value)) throw new Exception("Empty value");

            // The string is converted to bytes with UTF-8 unless another encoding is passed, then
            // loaded like file contents.
            if (encoding == null) encoding = Encoding.UTF8;

            Load(encoding.GetBytes(value), extension, key);
        }

        public void Save(FileInfo value, string key)
        {
            value.WriteAllBytes(GetBytes(key));
        }

        public byte[] GetBytes(string key)
        {
            // The encoding name comes from the "Encoding" app setting, with UTF-8 when the setting
            // is absent; an unknown name makes GetEncoding throw.
            var encoding = Encoding.GetEncoding((ConfigurationManager.AppSettings["Encoding"]) ?? "UTF-8");

            return GetBytes(key, encoding);
        }

        public byte[] GetBytes(string key, Encoding encoding)
        {
            if (SignInternal == null) throw new Exception("No subscriber for SignInternal");

            // Dictionary is copied into the record just before serializing, so it is the source of
            // the saved pairs and ParamItems set any other way are replaced.
            _license.ParamItems = Dictionary.Select(e => new ParamItem() { Name = e.Key, Value = e.Value }).ToArray();

            // The record is serialized to text and encoded with the same encoding, then encrypted
            // and signed, the reverse of the order Load undoes.
            var buffer = encoding.GetBytes(_license.Serialize(encoding, null));
            
            var encrypted = Encrypt(buffer, key);

            return SignInternal(encrypted);
        }
        
        /// <summary>
        /// Encrypt and Decrypt build the cipher from the same key string, so bytes encrypted here
        /// decrypt only with an identical key.
        /// </summary>
        private static byte[] Encrypt(byte[] value, string key)
        {
            using (var crypto = CreateDes(key))
            using (ICryptoTransform ct = crypto.CreateEncryptor())
                return ct.TransformFinalBlock(value, 0, value.Length);
        }

        private static byte[] Decrypt(byte[] value, string key)
        {
            using (var crypto = CreateDes(key))
            using (ICryptoTransform ct = crypto.CreateDecryptor())
                return ct.TransformFinalBlock(value, 0, value.Length);
        }

        private static TripleDES CreateDes(string key)
        {
            // The MD5 digest of the UTF-16 key bytes gives a 16-byte TripleDES key, and the IV is
            // all zero bytes of block length (64 bits, so 8 bytes); equal key strings therefore
            // always give the same cipher setup. Only the MD5 object is disposed here; the
            // returned cipher is disposed by its caller.
            using (var md = new MD5CryptoServiceProvider())
            {
                var des = new TripleDESCryptoServiceProvider();
                des.Key = md.ComputeHash(Encoding.Unicode.GetBytes(key));
                des.IV = new byte[des.BlockSize / 8];
                return des;
            }
        }

        /// <summary>
        /// Builds a canonical byte sequence from the policy fields in a fixed order and returns its
        /// SHA-256 digest as Base64, a 44-character string. Changing which fields are written,
        /// their order or their encoding changes every hash, and stored license hashes would no
        /// longer match.
        /// </summary>
        public static string GetHash(ISignaturePolicy policy, string hashType = "sha256")
        {
            using (var stream = new MemoryStream())
            {
                stream.Write(BitConverter.GetBytes(policy.DateOfIssue.Ticks));

                stream.Write(Encoding.Unicode.GetBytes(policy.PolicyIssuerName ?? ""));
                stream.Write(Encoding.Unicode.GetBytes(policy.FieldOfApplication ?? ""));
                stream.Write(Encoding.Unicode.GetBytes(policy.Name ?? ""));
                stream.Write(Encoding.Unicode.GetBytes(policy.Id.ToString()));
                
                // The signer count is written before the signers as a 4-byte integer, with 0 for a
                // null list, so a null list and an empty one hash the same.
                stream.Write(BitConverter.GetBytes(policy.SignerCollection == null ? 0 : policy.SignerCollection.Count()));

                if (policy.SignerCollection != null)
                    foreach (var signer in policy.SignerCollection)
                    {
                        stream.Write(Encoding.Unicode.GetBytes(signer.Id ?? ""));
                        stream.Write(Encoding.Unicode.GetBytes(signer.Deleted.ToString()));
                        stream.Write(Encoding.Unicode.GetBytes(signer.Mandatory.ToString()));
                        stream.Write(Encoding.Unicode.GetBytes(signer.Role.ToString()));
                        stream.Write(Encoding.Unicode.GetBytes(signer.GroupName ?? ""));
                        stream.Write(Encoding.Unicode.GetBytes(signer.SignType.ToString()));
                    }

                using (var hashAlgo = new SHA256Managed())
                {
                    // The stream is rewound because writing left its position at the end, and
                    // hashing reads from the current position.
                    stream.Seek(0, SeekOrigin.Begin);

                    return hashAlgo.ComputeHash(stream).ToBase64String();
                }
            }
        }

        /// <summary>
        /// The policy text is first turned into a policy object, so two texts that give the same
        /// fields and signers hash the same.
        /// </summary>
        public static string GetHash(string policy,  string hashType = "sha256")
        {
            return GetHash(SignaturePolicyFactory.NewInstance(policy), hashType);
        }

        /// <summary>
        /// Returns true only if the check day falls between the creation and expiration days
        /// inclusive, the client matches by license type, and the policy is allowed. Client ids are
        /// compared ignoring case; the default branch compares against the serial.
        /// </summary>
        public bool ValidLicense(string serial, string edrpou, string drfo, DateTime time, ISignaturePolicy policy)
        {
            if (ExpirationDate.Date < time.Date || CreationDate.Date > time.Date) 
                return false;

            switch (LicenseType)
            {
                case ELicenseType.Edrpou:
                    if (!ClientId.Equals(edrpou, StringComparison.OrdinalIgnoreCase))
                        return false;
                    break;

                case ELicenseType.Drfo:
                    if (!ClientId.Equals(drfo, StringComparison.OrdinalIgnoreCase))
                        return false;
                    break;

                case ELicenseType.DrfoEdrpou:
                    
                    // Here ClientId must equal edrpou, and if a drfo is supplied it must match the
                    // "drfo" dictionary entry; Dictionary must hold a "drfo" entry for this check,
                    // since the indexer throws KeyNotFoundException when it is missing.
                    if (!ClientId.Equals(edrpou, StringComparison.OrdinalIgnoreCase))
                        return false;

                    if (!string.IsNullOrEmpty(drfo) || !string.IsNullOrEmpty(Dictionary["drfo"]))
                    {
                        if (!string.IsNullOrEmpty(drfo) && !drfo.Equals(Dictionary["drfo"], StringComparison.OrdinalIgnoreCase))
                            return false;
                    }
               
                    break;

                default:
                    if (!ClientId.Equals(serial, StringComparison.OrdinalIgnoreCase))
                        return false;
                    break;
            }

            var hashList = SignaturePolicyHashCollection;

            // A license with no policy hashes allows any policy, including none.
            if (hashList.IsNullOrEmpty()) return true;

            // Once the license lists hashes, a null policy is refused.
            if (policy == null) return false;

            var hash = GetHash(policy, SignaturePolicyHashType);

            if (hashList.IndexOf(hash) >= 0) return true;

            return false;
        }

        public bool ValidLicense(string serial, string edrpou, string drfo, DateTime time, string policy)
        {
            // The policy text is turned into a policy object first and then checked the same way
            // as above.
            return ValidLicense(serial, edrpou, drfo, time, SignaturePolicyFactory.NewInstance(policy));
        }
    }
}
