/*
 * Checks the licence file in two steps. Confirm reads the file, decrypts it with the injected
 * IDecryptor and deserializes the result into a LicenceInfo. Validate calls Confirm and then
 * checks the expiry date. The parameterless Validate looks for the file next to the executing
 * assembly and passes that path to the other overload.
 */
using System;
using System.IO;
using System.Reflection;

namespace TalviTec.MediaDEPO.Author.Licence
{
	/// <summary>
	/// ライセンスファイルを復号化して検証します。ライセンスファイルはライブラリと同じフォルダに置かれます。
	/// </summary>
	public class AuthorLicenceValidator : IAuthorLicenceValidator
	{
		/// <summary>
		/// ライセンスファイルの名前
		/// </summary>
		public const string LICENCE_FILE_NAME = "AuthorMiddle.lic";

		private readonly IDecryptor _decryptor;

		public AuthorLicenceValidator(IDecryptor decryptor)
		{
			_decryptor = decryptor;
		}

		/// <summary>
		/// ライブラリと同じフォルダのライセンスファイルを検証します。
		/// </summary>
		public void Validate()
		{
			// CodeBase is a file URI; going through Uri.LocalPath turns it into a file system path
			// before the folder is taken.
			string folder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
			Validate(Path.Combine(folder, LICENCE_FILE_NAME));
		}

		/// <summary>
		/// ライセンスファイルを検証します。なければ LicenceNotFoundException、読めなければ
		/// LicenceInvalidException、期限切れなら LicenceExpiredException になります。
		/// </summary>
		public void Validate(string licenceFilePath)
		{
			ILicenceInfo info = Confirm(licenceFilePath);
			// A null ExpiredDate means there is no limit. Otherwise the date is compared with the
			// local DateTime.Now, so a date even one second in the past throws.
			if (info.ExpiredDate != null && info.ExpiredDate.Value < DateTime.Now)
			{
				throw new LicenceExpiredException(licenceFilePath);
			}
		}

		/// <summary>
		/// ライセンスファイルを復号化してその内容を返します。
		/// </summary>
		public ILicenceInfo Confirm(string licenceFilePath)
		{
			if (!File.Exists(licenceFilePath))
			{
				throw new LicenceNotFoundException(licenceFilePath);
			}
			LicenceInfo info = new LicenceInfo();
			// Any decryption or parse failure, of any type, is rethrown as LicenceInvalidException
			// with the original exception as the inner one. The file-exists test runs first, so a
			// missing file keeps its own exception.
			try
			{
				byte[] decrypted = _decryptor.Decrypt(File.ReadAllBytes(licenceFilePath));
				using (MemoryStream stream = new MemoryStream(decrypted))
				{
					info.Deserialize(stream);
				}
			}
			catch (Exception ex)
			{
				throw new LicenceInvalidException(licenceFilePath, ex);
			}
			return info;
		}
	}
}
