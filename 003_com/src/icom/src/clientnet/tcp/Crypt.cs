/*
 * Provides the parts of a key exchange and of encryption. Randomkey makes an 8-byte private key.
 * DHExchange turns it into the public value G^key mod P. DHSecret raises the peer's public value
 * to one's own key. Desencode encrypts with DES in ECB mode with PKCS7 padding. Every value
 * crosses as 8 big-endian bytes.
 */
using System;
using System.Buffers.Binary;
using System.Numerics;
using System.Security.Cryptography;

namespace icom.src.clientnet.tcp
{
    /// <summary>
    /// 64位 Diffie-Hellman 密钥交换与 DES(ECB, PKCS7) 加密，密钥均为 8 字节大端序
    /// </summary>
    public class Crypt : IDisposable
    {
        private const ulong P = 0xFFFFFFFFFFFFFFC5;
        private const ulong G = 5;

        private readonly DES Des = DES.Create();

        public byte[] Randomkey()
        {
            return RandomNumberGenerator.GetBytes(8);
        }

        public byte[] DHExchange(byte[] key)
        {
            return ModPow(G, key);
        }

        public byte[] DHSecret(byte[] otherPublic, byte[] myKey)
        {
            return ModPow(BinaryPrimitives.ReadUInt64BigEndian(otherPublic), myKey);
        }

        public byte[] Desencode(byte[] key, byte[] data)
        {
            Des.Key = key;
            return Des.EncryptEcb(data, PaddingMode.PKCS7);
        }

        private static byte[] ModPow(ulong value, byte[] exponent)
        {
            // The exponent bytes are read as unsigned and big-endian; the result is below P, so it
            // fits the 8-byte output.
            var r = BigInteger.ModPow(value, new BigInteger(exponent, true, true), P);
            var ret = new byte[8];
            BinaryPrimitives.WriteUInt64BigEndian(ret, (ulong)r);
            return ret;
        }

        public void Dispose()
        {
            Des.Dispose();
        }
    }
}
