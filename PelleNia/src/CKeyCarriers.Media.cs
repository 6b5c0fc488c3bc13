namespace PelleNia
{
    /// <summary>
    /// Keys read from key files and kept on key media (KeyMedia).
    /// </summary>
    public partial class CKeyCarriers
    {
        /// <summary>
        /// Changes the password of the key on a device: the key is read with the old password
        /// (a wrong one gives ECE_PasswordError) and written back under the new one; with
        /// verifyOnly the old password is only checked.
        /// </summary>
        public void ChangeKeyPassword(int typeIndex, int devIndex, string loginPass, string oldPassword, string newPassword, bool verifyOnly)
        {
            var key = CPrivateKey.LoadFromPfx(KeyMedia.Read(typeIndex, devIndex), oldPassword);
            if (!verifyOnly)
                KeyMedia.Replace(typeIndex, devIndex, key.SaveToPfx(newPassword));
        }

        /// <summary>
        /// Reads a key file with its password. A second key file, when given, supplies the
        /// encryption key of a pair kept in two files.
        /// </summary>
        public CPrivateKey GetPrivateKeyFromBin(byte[] obj, string password, byte[] encryptionKeyObj, string encryptionKeyPassword)
        {
            var key = CPrivateKey.LoadFromPfx(obj, password);
            if (encryptionKeyObj != null)
            {
                var encryption = CPrivateKey.LoadFromPfx(encryptionKeyObj, encryptionKeyPassword);
                key.SetEncryptionKey(encryption.SignKey, encryption.SignCertificate);
            }
            return key;
        }

        internal override void UnmanagedRelease()
        {
        }
    }
}
