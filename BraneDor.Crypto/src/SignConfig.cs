/*
 * Holds the signing key choice and its timestamp key choice as XML-serializable settings and
 * persists them to a file. SaveTo encrypts the password and PINs with Cipher on the live object,
 * serializes it, and restores the plain values in finally. LoadFrom deserializes and decrypts
 * them. Properties marked XmlIgnore are not written, so after loading they keep their defaults.
 * Equality and hashing depend only on DeviceIndex, DeviceTypeIndex and PublicKeyId.
 */
using System;
using System.Collections.Generic;
using BraneDor.Certificate;
using BraneDor.Crypto.Configuration;
using System.Xml.Serialization;
using System.IO;
using BraneDor.Crypto.Properties;
using BraneDor.Crypto.Enum;

namespace BraneDor.Crypto
{
    [Serializable]
    public class SignConfig : ICryptoKeyParameters
    {
        public SignConfig()
        {
            // Stamp is never left null, because SaveTo and LoadFrom dereference it; XmlSerializer
            // also goes through this constructor, so a file without a Stamp element still loads
            // with an empty one.
            Stamp = new StampConfig();
        }
        
        public SignConfig(int deviceIndex, string password, string pin, int selectlibrary , string libraryname, StampConfig stamp = null) {            
            DeviceIndex = deviceIndex;
            Password = password;
            Pin = pin;
            ProviderId = selectlibrary;
            ProviderName = libraryname;
            // A null stamp argument is replaced by an empty StampConfig for the same reason.
            Stamp = stamp ?? new StampConfig();
        }

        public int ProviderId { get; set; }

        /// <summary>
        /// DeviceTypeIndex is XmlIgnore, so the device type index is written and read under the
        /// name TypeIndex through this alias.
        /// </summary>
        public int TypeIndex
        {
            get { return DeviceTypeIndex; }
            set { DeviceTypeIndex = value; }
        }

        public int DeviceIndex { get; set; }

        public string DeviceName { get; set; }

        public bool DeviceNeedPin { get; set; }

        public string Password { get; set; }

        public string PublicKeyId { get; set; }

        public string Pin { get;set;}

        public StampConfig Stamp { get; set; }

        [XmlIgnore]
        public Guid CryptoServiceId { get; set; }

        [XmlIgnore]
        public int DeviceTypeIndex { get; set; }

        [XmlIgnore]
        public string DeviceTypeName { get; set; }

        [XmlIgnore]
        public bool PasswordHashed { get; set; }

        [XmlIgnore]
        public bool PinHashed { get; set; }

        [XmlIgnore]
        public string ProviderName { get; set; }

        [XmlIgnore]
        public ICertificateInfo CertificateInfo { get; set; }

        [XmlIgnore]
        public bool BadKey { get; set; }

        public List<SignPrintField> SignFieldList { get; set; }

        public override string ToString()
        {
            // A DeviceIndex of -10 shows the KeyInDisk resource text; any other index shows the
            // device name and type name joined by a space.
            return DeviceIndex != -10 ? DeviceName + " " + DeviceTypeName : CryptoResource.KeyInDisk;
        }

        private void CodePassword()
        {
            Password = Cipher.Encrypt(Password);
        }

        private void UnCodePassword()
        {
            Password = Cipher.Decrypt(Password);
        }

        public void SaveTo(string path)
        {
            // The plain values are kept so the object is unchanged after saving, even when
            // serialization or writing the file throws.
            var _pass = Password;
            var _pin = Pin;
            var _stamppass = Stamp.Password;
            var _stamppin = Stamp.Pin;
            try
            {
                if (!Password.IsNullOrEmpty()){CodePassword();}
                // A PIN is encrypted only when the device needs one; otherwise it is written as
                // is, and LoadFrom then clears it.
                if (DeviceNeedPin && !Pin.IsNullOrEmpty()) { Pin = Cipher.Encrypt(Pin); }

                if (!Stamp.Password.IsNullOrEmpty()) { Stamp.Password = Cipher.Encrypt(Stamp.Password); }
                if (Stamp.DeviceNeedPin && !Stamp.Pin.IsNullOrEmpty()) { Stamp.Pin = Cipher.Encrypt(Stamp.Pin); }
                var s = new XmlSerializer(typeof(SignConfig)); 
                using (var tw = new StreamWriter(path))
                {
                    s.Serialize(tw,this);
                }
            }
            finally
            {
                Password = _pass;
                Pin = _pin;

                Stamp.Password = _stamppass;
                Stamp.Pin = _stamppin;
            }
        }

        public static SignConfig LoadFrom(string path)
        {
            if (File.Exists(path))
            {
                var s = new XmlSerializer(typeof(SignConfig));
                using (var fs = new FileStream(path, FileMode.Open))
                {
                    var cfg = (SignConfig)s.Deserialize(fs);

                    if (!cfg.Password.IsNullOrEmpty()) {cfg.UnCodePassword();}
                    // PINs become empty when DeviceNeedPin is false; e.g. a file with
                    // DeviceNeedPin false and Pin 1234 loads with an empty Pin.
                    cfg.Pin = cfg.DeviceNeedPin && !cfg.Pin.IsNullOrEmpty() ? Cipher.Decrypt(cfg.Pin) : string.Empty;

                    if (!cfg.Stamp.Password.IsNullOrEmpty()) { cfg.Stamp.Password = Cipher.Decrypt(cfg.Stamp.Password); }
                    cfg.Stamp.Pin = cfg.Stamp.DeviceNeedPin && !cfg.Stamp.Pin.IsNullOrEmpty() ? Cipher.Decrypt(cfg.Stamp.Pin) : string.Empty;

                    return cfg;
                }
            }
            // A missing file gives device index 0, provider 0, empty strings and an empty stamp
            // rather than null.
            return  new SignConfig(0, "","",0,"",null);
        }

        protected bool Equals(SignConfig other)
        {
            // Password, PIN, provider and stamp are ignored, so two configs for the same key and
            // device compare equal.
            return DeviceIndex == other.DeviceIndex && DeviceTypeIndex == other.DeviceTypeIndex && string.Equals(PublicKeyId, other.PublicKeyId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires an exact type match, so an instance of a derived class never equals a
            // SignConfig.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((SignConfig) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = DeviceIndex;
                // Example: DeviceIndex 1, DeviceTypeIndex 2 and PublicKeyId null give 1*397 ^ 2 =
                // 399, then 399*397 ^ 0 = 158403; unchecked lets large values wrap instead of
                // throwing.
                hashCode = (hashCode*397) ^ DeviceTypeIndex;
                hashCode = (hashCode*397) ^ (PublicKeyId != null ? PublicKeyId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }

    [Serializable]
    public class SignPrintField
    {
        public string Name { get; set; }

        public string Header { get; set; }

        public int Width { get; set; }
    }

    [Serializable]
    public class StampConfig
    {
        public int TypeIndex { get; set; }

        public int DeviceIndex { get; set; }

        public string DeviceName { get; set; }

        public bool DeviceNeedPin { get; set; }

        public string Password { get; set; }

        public string Pin { get; set; }

        public string PublicKeyId { get; set; }

        /// <summary>
        /// Not written to XML, so it stays null after loading.
        /// </summary>
        [XmlIgnore]
        public string DeviceTypeName { get; set; }
        
        public override string ToString()
        {
            // Same display rule as SignConfig: a DeviceIndex of -10 shows the KeyInDisk text.
            return DeviceIndex != -10 ? DeviceName + " " + DeviceTypeName : CryptoResource.KeyInDisk;
        }
    }

    /// <summary>
    /// Filled by the ICryptoService verify and decrypt methods through their out parameters.
    /// </summary>
    public class TimeStamp
    {
        public bool IsStampAvaliable { get; set; }    

        public DateTime Time { get; set; }
    }
}
