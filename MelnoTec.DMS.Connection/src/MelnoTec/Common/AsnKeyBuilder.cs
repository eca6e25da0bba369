using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace MelnoTec.Common
{
    /// <summary>
    /// DER encoded ASN.1 data as built by AsnKeyBuilder.
    /// </summary>
    internal class AsnMessage
    {
        /// <summary>
        /// The array is kept by reference, and GetBytes returns that same array. Changes made
        /// through either are seen by both.
        /// </summary>
        private readonly byte[] m_data;

        public AsnMessage(byte[] data)
        {
            m_data = data;
        }

        public byte[] GetBytes() => m_data;
    }

    /// <summary>
    /// Builds the DER encoding of RSA and DSA keys: public keys as X.509 SubjectPublicKeyInfo,
    /// private keys as PKCS#8 PrivateKeyInfo (the bodies of PEM blocks, see PEMEncodedKey).
    /// </summary>
    internal static class AsnKeyBuilder
    {
        /// <summary>
        /// These are the OID content bytes only. Tlv adds the tag 0x06 and the length.
        /// </summary>
        internal static readonly byte[] RsaOid = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 }; // 1.2.840.113549.1.1.1
        internal static readonly byte[] DsaOid = { 0x2A, 0x86, 0x48, 0xCE, 0x38, 0x04, 0x01 };              // 1.2.840.10040.4.1

        public static AsnMessage PublicKeyToX509(RSAParameters publicKey)
        {
            var key = Sequence(Integer(publicKey.Modulus), Integer(publicKey.Exponent));
            // AlgorithmIdentifier carries NULL parameters (05 00), and the RSAPublicKey sequence
            // is wrapped in a BIT STRING.
            return new AsnMessage(Sequence(Sequence(Tlv(0x06, RsaOid), Tlv(0x05)), BitString(key)));
        }

        public static AsnMessage PublicKeyToX509(DSAParameters publicKey)
        {
            // For DSA, P, Q and G sit in the AlgorithmIdentifier parameters, and only Y goes into
            // the BIT STRING.
            var algorithm = Sequence(Tlv(0x06, DsaOid), Sequence(Integer(publicKey.P), Integer(publicKey.Q), Integer(publicKey.G)));
            return new AsnMessage(Sequence(algorithm, BitString(Integer(publicKey.Y))));
        }

        public static AsnMessage PrivateKeyToPKCS8(RSAParameters privateKey)
        {
            // RSAPrivateKey version 0, then its fields in the fixed PKCS#1 order.
            var key = Sequence(Integer(new byte[] { 0 }), Integer(privateKey.Modulus), Integer(privateKey.Exponent), Integer(privateKey.D),
                Integer(privateKey.P), Integer(privateKey.Q), Integer(privateKey.DP), Integer(privateKey.DQ), Integer(privateKey.InverseQ));
            // The PrivateKeyInfo version is 0, and the key sequence is wrapped in an OCTET STRING.
            return new AsnMessage(Sequence(Integer(new byte[] { 0 }), Sequence(Tlv(0x06, RsaOid), Tlv(0x05)), Tlv(0x04, key)));
        }

        public static AsnMessage PrivateKeyToPKCS8(DSAParameters privateKey)
        {
            var algorithm = Sequence(Tlv(0x06, DsaOid), Sequence(Integer(privateKey.P), Integer(privateKey.Q), Integer(privateKey.G)));
            // X is encoded as an INTEGER inside the OCTET STRING.
            return new AsnMessage(Sequence(Integer(new byte[] { 0 }), algorithm, Tlv(0x04, Integer(privateKey.X))));
        }

        private static byte[] Sequence(params byte[][] items) => Tlv(0x30, items.SelectMany(i => i).ToArray());

        /// <summary>
        /// The leading 0 is the unused-bits count, and key data always fills whole bytes.
        /// </summary>
        private static byte[] BitString(byte[] content) => Tlv(0x03, new byte[] { 0 }.Concat(content).ToArray());

        /// <summary>
        /// An unsigned big-endian number as INTEGER: leading zeros dropped, one zero put in front
        /// when the top bit is set.
        /// </summary>
        private static byte[] Integer(byte[] value)
        {
            int skip = 0;
            // At least one byte is kept, so zero encodes as 02 01 00. Example: {00 00 85} becomes
            // 02 02 00 85. The value must not be empty, because value[skip] is read.
            while (skip < value.Length - 1 && value[skip] == 0)
                skip++;
            var v = value.Skip(skip);
            if ((value[skip] & 0x80) != 0)
                v = new byte[] { 0 }.Concat(v);
            return Tlv(0x02, v.ToArray());
        }

        private static byte[] Tlv(byte tag, byte[] content = null)
        {
            content = content ?? new byte[0];
            var res = new List<byte> { tag };
            // Below 128, the length fits in one byte. Otherwise it is 0x80 plus the count of
            // length bytes, then the bytes big-endian. Example: 300 gives 82 01 2C.
            if (content.Length < 0x80)
            {
                res.Add((byte)content.Length);
            }
            else
            {
                var len = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                res.Add((byte)(0x80 | len.Length));
                res.AddRange(len);
            }
            res.AddRange(content);
            return res.ToArray();
        }
    }

    /// <summary>
    /// Reads RSA and DSA keys from their DER encoding: X.509 SubjectPublicKeyInfo and PKCS#8
    /// PrivateKeyInfo, or (for RSA with lookForKeyInfo false) the bare PKCS#1 key.
    /// </summary>
    internal class AsnKeyParser
    {
        private readonly byte[] m_data;
        /// <summary>
        /// The read position only moves forward, so one parser instance reads one key.
        /// </summary>
        private int m_pos;

        public AsnKeyParser(byte[] data)
        {
            m_data = data;
        }

        public RSAParameters ParseRSAPublicKey(bool lookForKeyInfo)
        {
            if (lookForKeyInfo)
            {
                ReadHeader(0x30);
                ReadAlgorithm(AsnKeyBuilder.RsaOid);
                ReadHeader(0x03);
                // The first byte of BIT STRING content is the unused-bits count, and it must be 0
                // for key data.
                if (m_data[m_pos++] != 0)
                    throw new CryptographicException("Unused bits in key bit string.");
            }
            ReadHeader(0x30);
            return new RSAParameters { Modulus = ReadInteger(), Exponent = ReadInteger() };
        }

        public RSAParameters ParseRSAPrivateKey(bool lookForKeyInfo)
        {
            if (lookForKeyInfo)
            {
                ReadHeader(0x30);
                // The PrivateKeyInfo version is read but not checked.
                ReadInteger();
                ReadAlgorithm(AsnKeyBuilder.RsaOid);
                ReadHeader(0x04);
            }
            ReadHeader(0x30);
            // The RSAPrivateKey version is read but not checked.
            ReadInteger();
            var p = new RSAParameters { Modulus = ReadInteger(), Exponent = ReadInteger() };
            // RSA.ImportParameters wants D as long as the modulus and the primes' values half as
            // long.
            int half = (p.Modulus.Length + 1) / 2;
            p.D = Pad(ReadInteger(), p.Modulus.Length);
            p.P = Pad(ReadInteger(), half);
            p.Q = Pad(ReadInteger(), half);
            p.DP = Pad(ReadInteger(), half);
            p.DQ = Pad(ReadInteger(), half);
            p.InverseQ = Pad(ReadInteger(), half);
            return p;
        }

        /// <summary>
        /// Always expects the SubjectPublicKeyInfo wrapper, since there is no bare form as for RSA.
        /// </summary>
        public DSAParameters ParseDSAPublicKey()
        {
            ReadHeader(0x30);
            var p = ReadDsaAlgorithm();
            ReadHeader(0x03);
            // Steps over the unused-bits byte of the BIT STRING.
            m_pos++;
            p.Y = ReadInteger();
            return p;
        }

        public DSAParameters ParseDSAPrivateKey()
        {
            ReadHeader(0x30);
            ReadInteger();
            var p = ReadDsaAlgorithm();
            ReadHeader(0x04);
            p.X = ReadInteger();
            return p;
        }

        private DSAParameters ReadDsaAlgorithm()
        {
            ReadHeader(0x30);
            ReadOid(AsnKeyBuilder.DsaOid);
            ReadHeader(0x30);
            return new DSAParameters { P = ReadInteger(), Q = ReadInteger(), G = ReadInteger() };
        }

        private void ReadAlgorithm(byte[] oid)
        {
            int len = ReadHeader(0x30);
            int end = m_pos + len;
            ReadOid(oid);
            // Jumps to the end of the AlgorithmIdentifier, whatever parameters it holds.
            m_pos = end; // parameters (NULL)
        }

        private void ReadOid(byte[] oid)
        {
            int len = ReadHeader(0x06);
            if (!m_data.Skip(m_pos).Take(len).SequenceEqual(oid))
                throw new CryptographicException("Unexpected key algorithm.");
            m_pos += len;
        }

        private byte[] ReadInteger()
        {
            int len = ReadHeader(0x02);
            // Leading zeros are dropped but the last byte is kept. Example: 00 85 gives {85}, and
            // 00 gives {00}.
            var value = m_data.Skip(m_pos).Take(len).SkipWhile((b, i) => b == 0 && i < len - 1).ToArray();
            m_pos += len;
            return value;
        }

        private int ReadHeader(byte tag)
        {
            // Throws when the data is used up or the tag differs from the expected one.
            if (m_pos >= m_data.Length || m_data[m_pos++] != tag)
                throw new CryptographicException("Invalid key data.");
            int len = m_data[m_pos++];
            // Long form: the low seven bits give the count of big-endian length bytes. Example: 82
            // 01 2C is 300.
            if ((len & 0x80) != 0)
            {
                int n = len & 0x7F;
                len = 0;
                for (int i = 0; i < n; i++)
                    len = (len << 8) | m_data[m_pos++];
            }
            // The content must fit inside the data, or reads past the end would follow.
            if (m_pos + len > m_data.Length)
                throw new CryptographicException("Invalid key data.");
            return len;
        }

        private static byte[] Pad(byte[] value, int length)
        {
            // Values already at or over the length come back unchanged, not truncated.
            if (value.Length >= length)
                return value;
            return new byte[length - value.Length].Concat(value).ToArray();
        }
    }
}
