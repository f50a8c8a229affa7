namespace TalviTec.MediaDEPO.Author
{
	#region VoiceIndexType列挙型
	/// <summary>
	/// 音声アイコン・テキスト化作成対象区分
	/// </summary>
	public enum VoiceIndexType
	{
		/// <summary>日本語</summary>
		Japanese = 1,

		/// <summary>英語</summary>
		English = 2,

		/// <summary>日英両方</summary>
		Both = 3,
	}
	#endregion
}
