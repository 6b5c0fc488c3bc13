/*
 * Holds a native key-manager pointer together with login, password, url and client id strings, and
 * adds two short overloads that forward to fuller ones.
 */
using System.Runtime.InteropServices;

namespace PelleNia
{
    public partial class CKeyCarriers : BaseDispose
    {
        protected unsafe nki.INKIManager* m_pNKIManager;
        protected string m_login;
        protected string m_password;
        protected string m_url;
        protected string m_clientId;

        public void ChangeKeyPassword([In] int typeIndex, [In] int devIndex,
            [In] string loginPass, [In] string oldPassword, string newPassword)
        {
            // Forwards the call with false for the extra flag.
            ChangeKeyPassword(typeIndex, devIndex, loginPass, oldPassword, newPassword, false);
        }

        public CPrivateKey GetPrivateKeyFromBin([In] byte[] obj, [In] string password)
        {
            // The casts select the overload taking byte[] and string for the two added arguments,
            // both passed as null.
            return GetPrivateKeyFromBin(obj, password, (byte[])null, (string)null);
        }
    }
}
