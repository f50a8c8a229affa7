namespace TalviTec.MediaDEPO.Author
{
	/// <summary>
	/// 復号化のインターフェイスです
	/// </summary>
	public interface IDecryptor
	{
		/// <summary>
		/// 復号化する
		/// </summary>
		/// <param name="encrypted">暗号化データ</param>
		/// <returns>復号化データ</returns>
		byte[] Decrypt(byte[] encrypted);

		/// <summary>
		/// 鍵と初期化ベクタを指定して復号化する
		/// </summary>
		/// <param name="encrypted">暗号化データ</param>
		/// <param name="key">鍵</param>
		/// <param name="iv">初期化ベクタ</param>
		/// <returns>復号化データ</returns>
		byte[] Decrypt(byte[] encrypted, byte[] key, byte[] iv);
	}

	/// <summary>
	/// 暗号化のインターフェイスです
	/// </summary>
	public interface IEncryptor
	{
		/// <summary>
		/// 暗号化する
		/// </summary>
		/// <param name="decrypted">平文データ</param>
		/// <returns>暗号化データ</returns>
		byte[] Encrypt(byte[] decrypted);

		/// <summary>
		/// 鍵と初期化ベクタを指定して暗号化する
		/// </summary>
		/// <param name="decrypted">平文データ</param>
		/// <param name="key">鍵</param>
		/// <param name="iv">初期化ベクタ</param>
		/// <returns>暗号化データ</returns>
		byte[] Encrypt(byte[] decrypted, byte[] key, byte[] iv);
	}
}
