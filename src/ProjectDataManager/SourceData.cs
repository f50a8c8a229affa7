namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// ソースデータ
	/// </summary>
	public class SourceData
	{
		#region プロパティ

		/// <summary>
		/// ファイルパス
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// 有効時間
		/// </summary>
		public long Duration { get; set; }

		/// <summary>
		/// ファイル名
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// 映像有無
		/// </summary>
		public bool HasVideo { get; set; }

		/// <summary>
		/// 音声有無
		/// </summary>
		public bool HasAudio { get; set; }
		#endregion
	}
}
