using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using PelleNia;

namespace BrisaNex.CryptoLibrary
{
    /// <summary>
    /// Private keys: read from a key file or a key medium with the password, exported, given a new
    /// password, deleted from a medium.
    /// </summary>
    public partial class CryptoCore
    {
        /// <summary>
        /// Reads a key file; certificates of the key that are in the store are joined to it.
        /// </summary>
        public OperationResult<CPrivateKey> ReadPrivateKey(byte[] keyFile, string password)
        {
            return Run(() => JoinCertificates(new CKeyCarriers().GetPrivateKeyFromBin(keyFile, password)));
        }

        public OperationResult<CPrivateKey> ReadPrivateKeyFromDevice(int devType, int devId, string loginPassword, string password)
        {
            return Run(() => JoinCertificates(new CKeyCarriers().GetPrivateKeyFromBin(KeyMedia.Read(devType, devId), password)));
        }

        /// <summary>
        /// The key file of the key under the password, to be written where the user chooses.
        /// </summary>
        public OperationResult<byte[]> ExportPrivateKey(CPrivateKey key, string password)
        {
            return Run(() => key.SaveToPfx(password));
        }

        public OperationResult<bool> ChangePrivateKeyPassword(int devType, int devId, string loginPassword, string oldPassword, string newPassword)
        {
            return Run(() =>
            {
                new CKeyCarriers().ChangeKeyPassword(devType, devId, loginPassword, oldPassword, newPassword);
                return true;
            });
        }

        /// <summary>
        /// Deletes the key from a medium once its password is confirmed.
        /// </summary>
        public OperationResult<bool> DeletePrivateKey(int devType, int devId, string loginPassword, string password)
        {
            return Run(() =>
            {
                new CKeyCarriers().ChangeKeyPassword(devType, devId, loginPassword, password, null, true);
                KeyMedia.Delete(devType, devId);
                return true;
            });
        }

        /// <summary>
        /// The key media that hold a key (with blank, also those that do not yet, to write one),
        /// as (device type, device) pairs.
        /// </summary>
        public OperationResult<IList<Tuple<int, int>>> GetDevices(bool blank)
        {
            return Run(() => KeyMedia.GetDevices(blank));
        }

        /// <summary>
        /// Gives the key the store's certificates of its public keys, where it has none.
        /// </summary>
        private CPrivateKey JoinCertificates(CPrivateKey key)
        {
            var certificates = StoreCertificates().ToList();
            if (key.SignCertificate == null)
                key.SignCertificate = certificates.FirstOrDefault(o => IsKeyOf(o, key.SignKey));
            if (key.EncryptionKey != null && key.EncryptionCertificate == null)
                key.EncryptionCertificate = certificates.FirstOrDefault(o => IsKeyOf(o, key.EncryptionKey));
            return key;
        }

        private static bool IsKeyOf(CCertificate certificate, ECPrivateKeyParameters key)
        {
            var publicKey = certificate.Certificate.GetPublicKey() as ECPublicKeyParameters;
            return publicKey != null && publicKey.Q.Equals(UaCrypto.PublicKey(key).Q);
        }
    }
}
