/*
 * Encrypts and decrypts byte arrays with Rijndael in CBC mode. The key is derived from the pass
 * phrase, and the IV is the ASCII bytes of the init vector string. Each call derives the same
 * 32-byte key again, with no salt. Output therefore decrypts only with an instance built from the
 * same pass phrase and init vector.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Cyvira.Infrastructure.Encryption
{
    public class SHA1Encryptor : IEncryptor
    {
        private string InitVector { get; set; }
        private string PassPhrase { get; set; }

        public SHA1Encryptor(string initVector, string passPhrase)
        {
            InitVector = initVector;
            PassPhrase = passPhrase;
        }

        public byte[] Encrypt(byte[] toEncrypt)
        {
            // Set up the encryption objects
            using (PasswordDeriveBytes password = new PasswordDeriveBytes(PassPhrase, null))
            {
                // Taking 32 bytes gives a 256-bit key, and Decrypt takes the same 32 bytes, so
                // both sides match.
                byte[] key = password.GetBytes(32);
                using (RijndaelManaged rMgr = new RijndaelManaged())
                {
                    rMgr.Mode = CipherMode.CBC;

                    // With Rijndael's default 128-bit block, the ASCII bytes of InitVector must be
                    // 16 long, so the string needs 16 single-byte characters or creating the
                    // transform throws.
                    using (ICryptoTransform transform = rMgr.CreateEncryptor(key, Encoding.ASCII.GetBytes(InitVector)))
                    {
                        using (MemoryStream mOutput = new MemoryStream())
                        {
                            using (CryptoStream toEncryptStream = new CryptoStream(mOutput, transform, CryptoStreamMode.Write))
                            {
                                toEncryptStream.Write(toEncrypt, 0, toEncrypt.Length);
                                // FlushFinalBlock writes the padded last block. It has to run
                                // before ToArray, which is called while the CryptoStream is still
                                // open, or the final block would be missing.
                                toEncryptStream.FlushFinalBlock();
                                return mOutput.ToArray();
                            }
                        }                        
                    }
                }
            }
        }

        public byte[] Decrypt(byte[] toDecrypt)
        {
            // Set up the encryption objects
            using (PasswordDeriveBytes password = new PasswordDeriveBytes(PassPhrase, null))
            {
                byte[] key = password.GetBytes(32);
                using (RijndaelManaged rMgr = new RijndaelManaged())
                {
                    rMgr.Mode = CipherMode.CBC;
                    using (ICryptoTransform transform = rMgr.CreateDecryptor(key, Encoding.ASCII.GetBytes(InitVector)))
                    {
                        using (MemoryStream mInput = new MemoryStream(toDecrypt))
                        {
                            using (CryptoStream encryptStream = new CryptoStream(mInput, transform, CryptoStreamMode.Read))
                            {
                                // The buffer is sized to the cipher text, which padding makes at
                                // least as long as the plain text. The array is then cut to the
                                // count that Read returned.
                                byte[] tempBuffer = new byte[toDecrypt.Length];
                                var count = encryptStream.Read(tempBuffer, 0, tempBuffer.Length);
                                Array.Resize(ref tempBuffer, count);
                                return tempBuffer;
                            }
                        }                        
                    }
                }
            }
        }
    }
}
