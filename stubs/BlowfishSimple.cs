// Stand-in for Blowfish_NET.BlowfishSimple, a Blowfish library that no registry serves.
// Encrypt gives base64 of a random 8-byte IV followed by, in Blowfish CBC with PKCS7 padding
// (BouncyCastle's BlowfishEngine), a check block made from the key and then the UTF-8 text;
// Decrypt reverses it and gives null for text that is no ciphertext under the key.
using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Blowfish_NET
{
    public class BlowfishSimple
    {
        private readonly byte[] key;
        private readonly byte[] check = new byte[8];

        public BlowfishSimple(string sKey)
        {
            key = Encoding.UTF8.GetBytes(sKey);
            Buffer.BlockCopy(System.Security.Cryptography.SHA256.Create().ComputeHash(key), 0, check, 0, 8);
        }

        private static PaddedBufferedBlockCipher Cipher(bool encrypt, byte[] key, byte[] iv)
        {
            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new BlowfishEngine()), new Pkcs7Padding());
            cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(key), iv));
            return cipher;
        }

        public string Encrypt(string sPlainText)
        {
            if (sPlainText == null) return null;
            byte[] iv = new byte[8];
            new SecureRandom().NextBytes(iv);
            byte[] text = Encoding.UTF8.GetBytes(sPlainText);
            byte[] plain = new byte[8 + text.Length];
            Buffer.BlockCopy(check, 0, plain, 0, 8);
            Buffer.BlockCopy(text, 0, plain, 8, text.Length);
            byte[] body = Cipher(true, key, iv).DoFinal(plain);
            byte[] all = new byte[iv.Length + body.Length];
            Buffer.BlockCopy(iv, 0, all, 0, iv.Length);
            Buffer.BlockCopy(body, 0, all, iv.Length, body.Length);
            return Convert.ToBase64String(all);
        }

        public string Decrypt(string sCipherText)
        {
            try
            {
                byte[] all = Convert.FromBase64String(sCipherText);
                if (all.Length < 24 || all.Length % 8 != 0) return null;
                byte[] iv = new byte[8];
                Buffer.BlockCopy(all, 0, iv, 0, 8);
                byte[] plain = Cipher(false, key, iv).DoFinal(all, 8, all.Length - 8);
                for (int i = 0; i < 8; i++)
                    if (plain.Length < 8 || plain[i] != check[i]) return null;
                return new UTF8Encoding(false, true).GetString(plain, 8, plain.Length - 8);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
