/*
 * Computes a SHA-256 fingerprint of a signature policy. Selected policy fields, then each signer's
 * fields, are written in a fixed order into a memory stream. The stream is hashed and the digest
 * is returned as a base64 string.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// Extensions for ISignaturePolicy
    /// </summary>
    public static class SignaturePolicyExtensions
    {
        /// <summary>
        /// Часть хеша политики подписи формуется по следующему алгоритму
        /// 1. Формируется массив данных содержащий
        ///     - время создания политики
        ///     - информация о политики
        ///     - идентификатор политики
        ///     - количество подписантов согласно политике
        ///     - данные о подписантах
        /// 2. От массива данных вычисляется хеш SHA256
        /// </summary>
        /// <param name="value"></param>
        /// <returns>hash as base64 string</returns>
        public static string GetHash(this ISignaturePolicy value)
        {
            // A null policy yields a null hash rather than an exception.
            if (value == null)
                return default(string);

            using (var stream = new MemoryStream())
            {
                // Strings are written as UTF-16 bytes and numbers in the machine's byte order.
                // Changing any encoding, field or order changes every hash produced.
                stream.Write(BitConverter.GetBytes(value.DateOfIssue.Ticks));
                stream.Write(Encoding.Unicode.GetBytes(value.PolicyIssuerName ?? ""));
                stream.Write(Encoding.Unicode.GetBytes(value.FieldOfApplication ?? ""));
                stream.Write(Encoding.Unicode.GetBytes(value.Name ?? ""));
                stream.Write(Encoding.Unicode.GetBytes(value.Id.ToString() ?? ""));
                // The signer count precedes the signer data; a null collection counts as zero and
                // adds nothing after it.
                stream.Write(BitConverter.GetBytes(value.SignerCollection == null ? 0 : value.SignerCollection.Count()));

                if (value.SignerCollection != null)
                {
                    // Signers are hashed in enumeration order, so SignerCollection.Sort changes
                    // the hash whenever it reorders them.
                    foreach (var signer in value.SignerCollection)
                    {
                        stream.Write(Encoding.Unicode.GetBytes(signer.Id ?? ""));
                        // These values are hashed as their ToString text, not as binary values.
                        stream.Write(Encoding.Unicode.GetBytes(signer.Deleted.ToString()));
                        stream.Write(Encoding.Unicode.GetBytes(signer.Mandatory.ToString()));
                        stream.Write(Encoding.Unicode.GetBytes(signer.Role.ToString()));
                        stream.Write(Encoding.Unicode.GetBytes(signer.GroupName ?? ""));
                        stream.Write(Encoding.Unicode.GetBytes(signer.SignType.ToString()));
                    }
                }


                using (var crypto = new SHA256Managed())
                {
                    // Writing leaves the position at the end, so the stream is rewound first;
                    // without the seek ComputeHash would read zero bytes.
                    stream.Seek(0, SeekOrigin.Begin);
                    return crypto.ComputeHash(stream).ToBase64String();
                }
            }
        }
    }
}
