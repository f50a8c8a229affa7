// Stand-in for the maker's licence key (AuthorLicenceDecryptor). This project does not have the key,
// so the stand-in holds none and refuses every licence: decrypting always fails. It derives from the
// library's CryptUtilityBase, so the library compiles this file from here (see src/AuthorMiddle.csproj).
using System.Security.Cryptography;

namespace TalviTec.MediaDEPO.Author.Licence
{
	public class AuthorLicenceDecryptor : CryptUtilityBase, IDecryptor
	{
		protected override byte[] GetIV()
		{
			throw new CryptographicException("no licence key");
		}

		protected override byte[] GetKey()
		{
			throw new CryptographicException("no licence key");
		}

		protected override SymmetricAlgorithm GetAlgorithm()
		{
			return Aes.Create();
		}

		byte[] IDecryptor.Decrypt(byte[] encrypted)
		{
			return Decrypt(encrypted);
		}

		byte[] IDecryptor.Decrypt(byte[] encrypted, byte[] key, byte[] iv)
		{
			return Decrypt(encrypted, key, iv);
		}
	}
}
