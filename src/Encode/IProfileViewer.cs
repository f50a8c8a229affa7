namespace TalviTec.MediaDEPO.Author.Encode
{
	/// <summary>
	/// Profile取得のインターフェイスです
	/// </summary>
	public interface IProfileViewer
	{
		/// <summary>
		/// Profile一覧を取得する
		/// </summary>
		/// <returns>Profile一覧</returns>
		Profile[] GetProfileList();

		/// <summary>
		/// 指定したファイルからProfile一覧を取得する
		/// </summary>
		/// <param name="fileNames">プロファイルファイル一覧</param>
		/// <returns>Profile一覧</returns>
		Profile[] GetProfileList(string[] fileNames);

		/// <summary>
		/// Profileフォルダのパスを返す
		/// </summary>
		/// <returns>Profileフォルダ</returns>
		string GetProfileFolder();
	}
}
