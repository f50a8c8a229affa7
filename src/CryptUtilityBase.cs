/*
 * Encrypts and decrypts whole byte arrays with a symmetric algorithm, key and IV that a subclass
 * supplies through three abstract getters. The one-argument Encrypt and Decrypt read the key and
 * IV from those getters and forward to the three-argument overloads. Those overloads build a
 * transform from GetAlgorithm and pass it to Crypt, so both directions share one streaming path.
 */
using System.IO;
using System.Security.Cryptography;

namespace TalviTec.MediaDEPO.Author
{
    /// <summary>
    /// 暗号化ライブラリのベースクラス
    /// </summary>
    public abstract class CryptUtilityBase
    {
        /// <summary>
        /// 初期化ベクターを取得
        /// </summary>
        /// <returns>初期化ベクター</returns>
        protected abstract byte[] GetIV();

        /// <summary>
        /// 暗号鍵を取得
        /// </summary>
        /// <returns>暗号鍵</returns>
        protected abstract byte[] GetKey();

        /// <summary>
        /// 暗号化アルゴリズムを取得
        /// </summary>
        /// <returns>暗号化アルゴリズム</returns>
        protected abstract SymmetricAlgorithm GetAlgorithm();

        protected byte[] Encrypt(byte[] decrypted)
        {
            return Encrypt(decrypted, GetKey(), GetIV());
        }

        /// <summary>
        /// データを暗号化します
        /// </summary>
        /// <param name="decrypted">暗号化前データ</param>
        /// <param name="key">暗号鍵</param>
        /// <param name="iv">初期化ベクター</param>
        /// <returns>暗号化済みデータ</returns>
        protected byte[] Encrypt(byte[] decrypted, byte[] key, byte[] iv)
        {
            // GetAlgorithm is called anew on every call, and the key and IV must be valid lengths
            // for that algorithm or CreateEncryptor throws.
            ICryptoTransform encryptor = GetAlgorithm().CreateEncryptor(key, iv);
            return Crypt(decrypted, encryptor);
        }

        /// <summary>
        /// Recovers the original bytes only if GetKey, GetIV and GetAlgorithm return what the
        /// matching Encrypt used.
        /// </summary>
        protected byte[] Decrypt(byte[] encrypted)
        {
            return Decrypt(encrypted, GetKey(), GetIV());
        }

        /// <summary>
        /// データを復号化します
        /// </summary>
        /// <param name="encrypted">暗号化済みデータ</param>
        /// <param name="key">暗号鍵</param>
        /// <param name="iv">初期化ベクター</param>
        /// <returns>暗号化前データ</returns>
        protected byte[] Decrypt(byte[] encrypted, byte[] key, byte[] iv)
        {
            ICryptoTransform decryptor = GetAlgorithm().CreateDecryptor(key, iv);
            return Crypt(encrypted, decryptor);
        }

        /// <summary>
        /// Only the transform decides the direction; source must not be null because its Length is
        /// read.
        /// </summary>
        private byte[] Crypt(byte[] source, ICryptoTransform transform)
        {
            //
            // http://msdn.microsoft.com/ja-jp/library/system.security.cryptography.icryptotransform(v=vs.90).aspx
            //
            byte[] dest = null;

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    //
                    // 暗号(復号)化対象データを書き込みます (byte[] -> transform -> memory stream)
                    //
                    cs.Write(source, 0, source.Length);
                    // Writes the final padded block; reading the buffer before this would lose the
                    // tail, and when decrypting, bad padding raises here.
                    cs.FlushFinalBlock();

                    //
                    // 暗号(復号)化済データを取得します (memory stream -> byte[])
                    //
                    dest = ms.ToArray();

                    //
                    // Disposeですが、cloesコールされるのでOK.
                    //
                    cs.Close();
                }
                ms.Close();
            }

            return dest;
        }
    }
}
