using System;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace PelleNia
{
    /// <summary>
    /// The Ukrainian algorithms over BouncyCastle: GOST 34.311-95 hashing with the DKE S-box,
    /// DSTU 4145-2002 keys on the named curves and signatures in the little-endian form
    /// (OID dstu4145le), and the public-key encoding of certificates and requests.
    /// </summary>
    internal static class UaCrypto
    {
        internal static readonly DerObjectIdentifier Gost34311 = new DerObjectIdentifier("1.2.804.2.1.1.1.1.2.1");

        internal static readonly SecureRandom Random = new SecureRandom();

        /// <summary>
        /// The default DKE (No. 1), expanded to the 128 four-bit entries a GOST 28147 S-box holds.
        /// </summary>
        internal static readonly byte[] DefaultSBox = ExpandSBox(Dstu4145Params.GetDefaultDke().GetOctets());

        internal static byte[] ExpandSBox(byte[] dke)
        {
            var sbox = new byte[128];
            for (var i = 0; i < dke.Length; i++)
            {
                sbox[i * 2] = (byte)((dke[i] >> 4) & 0xf);
                sbox[i * 2 + 1] = (byte)(dke[i] & 0xf);
            }
            return sbox;
        }

        internal static byte[] Hash(byte[] data, byte[] sbox = null)
        {
            var digest = new Gost3411Digest(sbox ?? DefaultSBox);
            digest.BlockUpdate(data, 0, data.Length);
            var hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            return hash;
        }

        /// <summary>
        /// The named curve by its index (0 = 163 bits ... 9 = 431 bits).
        /// </summary>
        internal static ECNamedDomainParameters Curve(int index)
        {
            var oids = Dstu4145NamedCurves.GetOids();
            if (index < 0 || index >= oids.Length)
                throw new OblaNoException(OblaNoErrorCode.InvalidArgs);

            return new ECNamedDomainParameters(oids[index], Dstu4145NamedCurves.GetByOid(oids[index]));
        }

        internal static ECPrivateKeyParameters GenerateKey(int curve)
        {
            var generator = new Dstu4145KeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Curve(curve), Random));
            return (ECPrivateKeyParameters)generator.GenerateKeyPair().Private;
        }

        /// <summary>
        /// Q = -dG, as DSTU 4145 defines the public key.
        /// </summary>
        internal static ECPublicKeyParameters PublicKey(ECPrivateKeyParameters key)
        {
            return new ECPublicKeyParameters(key.Parameters.G.Multiply(key.D).Negate().Normalize(), key.Parameters);
        }

        /// <summary>
        /// The key as certificates and requests carry it: the curve's OID (and the DKE when asked),
        /// the compressed point reversed into little-endian order.
        /// </summary>
        internal static SubjectPublicKeyInfo ToSubjectPublicKeyInfo(ECPrivateKeyParameters key, bool includeDke)
        {
            var curve = ((ECNamedDomainParameters)key.Parameters).Name;
            var parameters = includeDke ? new Dstu4145Params(curve, Dstu4145Params.GetDefaultDke()) : new Dstu4145Params(curve);
            var point = Dstu4145PointEncoder.EncodePoint(PublicKey(key).Q);
            Array.Reverse(point);
            return new SubjectPublicKeyInfo(new AlgorithmIdentifier(UAObjectIdentifiers.dstu4145le, parameters), new DerOctetString(point));
        }

        /// <summary>
        /// The S-box of a public key: its DKE when the key's parameters carry one, else the default.
        /// </summary>
        internal static byte[] SBoxOf(SubjectPublicKeyInfo info)
        {
            var parameters = info.Algorithm.Parameters == null ? null : Dstu4145Params.GetInstance(info.Algorithm.Parameters);
            return parameters != null && parameters.Dke != null ? ExpandSBox(parameters.Dke.GetOctets()) : DefaultSBox;
        }

        /// <summary>
        /// GOST 34.311 over the data, then DSTU 4145 over the hash.
        /// </summary>
        internal static ISigner CreateSigner(bool forSigning, ICipherParameters key, byte[] sbox)
        {
            var signer = new DsaDigestSigner(new Dstu4145Signer(), new Gost3411Digest(sbox ?? DefaultSBox), new SignatureEncoding());
            signer.Init(forSigning, forSigning ? new ParametersWithRandom(key, Random) : key);
            return signer;
        }

        internal static byte[] Sign(ECPrivateKeyParameters key, byte[] sbox, byte[] data)
        {
            var signer = CreateSigner(true, key, sbox);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.GenerateSignature();
        }

        internal static bool Verify(AsymmetricKeyParameter key, byte[] sbox, byte[] data, byte[] signature)
        {
            var signer = CreateSigner(false, key, sbox);
            signer.BlockUpdate(data, 0, data.Length);
            try
            {
                return signer.VerifySignature(signature);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the certificate's key, with its S-box, signed the data.
        /// </summary>
        internal static bool Verify(Org.BouncyCastle.X509.X509Certificate signer, byte[] data, byte[] signature)
        {
            return Verify(signer.GetPublicKey(), SBoxOf(signer.SubjectPublicKeyInfo), data, signature);
        }

        /// <summary>
        /// Rounds of GOST 34.311 that turn a password into a key.
        /// </summary>
        private const int Iterations = 10000;

        /// <summary>
        /// Data under a password: SEQUENCE { salt, iterations, iv, MAC, encrypted }, encrypted with
        /// GOST 28147-89 (gamma mode) under a key hashed from the password and the salt, with the
        /// GOST 28147 MAC of the plain data that tells a wrong password.
        /// </summary>
        internal static byte[] Protect(byte[] data, string password)
        {
            var salt = SecureRandom.GetNextBytes(Random, 32);
            var iv = SecureRandom.GetNextBytes(Random, 8);
            var key = DeriveKey(password, salt, Iterations);
            return new DerSequence(new DerOctetString(salt), new DerInteger(Iterations), new DerOctetString(iv),
                new DerOctetString(Mac(key, null, data)), new DerOctetString(Gamma(key, iv, data))).GetEncoded();
        }

        /// <summary>
        /// The data of Protect; a wrong password gives ECE_PasswordError.
        /// </summary>
        internal static byte[] Unprotect(byte[] data, string password)
        {
            Asn1Sequence sequence;
            try
            {
                sequence = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(data));
            }
            catch (Exception)
            {
                throw new OblaNoException(OblaNoErrorCode.ECE_FileFormatInvalid);
            }

            var key = DeriveKey(password, Asn1OctetString.GetInstance(sequence[0]).GetOctets(), DerInteger.GetInstance(sequence[1]).IntValueExact);
            var plain = Gamma(key, Asn1OctetString.GetInstance(sequence[2]).GetOctets(), Asn1OctetString.GetInstance(sequence[4]).GetOctets());
            if (!Mac(key, null, plain).SequenceEqual(Asn1OctetString.GetInstance(sequence[3]).GetOctets()))
                throw new OblaNoException(OblaNoErrorCode.ECE_PasswordError);
            return plain;
        }

        private static byte[] DeriveKey(string password, byte[] salt, int iterations)
        {
            var key = Hash(System.Text.Encoding.UTF8.GetBytes(password ?? string.Empty).Concat(salt).ToArray());
            for (var i = 1; i < iterations; i++)
                key = Hash(key);
            return key;
        }

        /// <summary>
        /// GOST 28147-89 in gamma mode (GOFB): the same call encrypts and decrypts data of any length.
        /// </summary>
        internal static byte[] Gamma(byte[] key, byte[] iv, byte[] data)
        {
            return Process(new GOfbBlockCipher(new Gost28147Engine()), true, new ParametersWithIV(SBoxKey(key), iv), data);
        }

        /// <summary>
        /// GOST 28147-89 in cipher feedback mode (CFB-64), for content of any length.
        /// </summary>
        internal static byte[] Cfb(bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            return Process(new CfbBlockCipher(new Gost28147Engine(), 64), encrypt, new ParametersWithIV(SBoxKey(key), iv), data);
        }

        /// <summary>
        /// GOST 28147-89 simple replacement (ECB), for whole 8-byte blocks such as a wrapped key.
        /// </summary>
        internal static byte[] Ecb(bool encrypt, byte[] key, byte[] data)
        {
            return Process(new Gost28147Engine(), encrypt, SBoxKey(key), data);
        }

        /// <summary>
        /// The GOST 28147-89 MAC (imitovstavka), 4 bytes, from the IV when one is given.
        /// </summary>
        internal static byte[] Mac(byte[] key, byte[] iv, byte[] data)
        {
            // Starting from the IV is the same as adding it to the first block.
            if (iv != null)
            {
                data = (byte[])data.Clone();
                for (var i = 0; i < 8 && i < data.Length; i++)
                    data[i] ^= iv[i];
            }

            var mac = new Gost28147Mac();
            mac.Init(SBoxKey(key));
            mac.BlockUpdate(data, 0, data.Length);
            var result = new byte[mac.GetMacSize()];
            mac.DoFinal(result, 0);
            return result;
        }

        private static ParametersWithSBox SBoxKey(byte[] key)
        {
            return new ParametersWithSBox(new KeyParameter(key), DefaultSBox);
        }

        /// <summary>
        /// Runs the cipher block by block; a last partial block is padded and cut back, which
        /// suits the stream modes.
        /// </summary>
        private static byte[] Process(IBlockCipher cipher, bool encrypt, ICipherParameters parameters, byte[] data)
        {
            cipher.Init(encrypt, parameters);
            var input = new byte[8];
            var output = new byte[8];
            var result = new byte[data.Length];
            for (var i = 0; i < data.Length; i += 8)
            {
                var length = Math.Min(8, data.Length - i);
                Array.Clear(input, 0, 8);
                Array.Copy(data, i, input, 0, length);
                cipher.ProcessBlock(input, 0, output, 0);
                Array.Copy(output, 0, result, i, length);
            }
            return result;
        }

        /// <summary>
        /// The signing side of certificates and requests.
        /// </summary>
        internal sealed class SignatureFactory : ISignatureFactory
        {
            private readonly ECPrivateKeyParameters _key;

            internal SignatureFactory(ECPrivateKeyParameters key)
            {
                _key = key;
            }

            public object AlgorithmDetails
            {
                get { return new AlgorithmIdentifier(UAObjectIdentifiers.dstu4145le); }
            }

            public IStreamCalculator<IBlockResult> CreateCalculator()
            {
                return new DefaultSignatureCalculator(CreateSigner(true, _key, null));
            }
        }

        /// <summary>
        /// The signature value: an OCTET STRING of s and r, each as long as the curve's order,
        /// written in reverse (little-endian) byte order.
        /// </summary>
        private sealed class SignatureEncoding : IDsaEncoding
        {
            public BigInteger[] Decode(BigInteger n, byte[] encoding)
            {
                var bytes = ((Asn1OctetString)Asn1Object.FromByteArray(encoding)).GetOctets().Reverse().ToArray();
                var half = bytes.Length / 2;
                return new[] { new BigInteger(1, bytes, half, half), new BigInteger(1, bytes, 0, half) };
            }

            public byte[] Encode(BigInteger n, BigInteger r, BigInteger s)
            {
                var length = GetLength(n);
                var bytes = new byte[length * 2];
                s.ToByteArrayUnsigned().CopyTo(bytes, length - s.ToByteArrayUnsigned().Length);
                r.ToByteArrayUnsigned().CopyTo(bytes, bytes.Length - r.ToByteArrayUnsigned().Length);
                Array.Reverse(bytes);
                return new DerOctetString(bytes).GetEncoded();
            }

            public int GetMaxEncodingSize(BigInteger n)
            {
                return GetLength(n) * 2 + 4;
            }

            private static int GetLength(BigInteger n)
            {
                return (n.BitLength + 7) / 8;
            }
        }
    }
}
