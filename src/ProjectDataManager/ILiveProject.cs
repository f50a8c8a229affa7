
namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// LiveRecorder プロジェクトのデータ管理用インターフェイスです。
	/// </summary>
	public interface ILiveProject : IVideoProject
	{
		/// <summary>
		/// 録画開始日時を取得・設定する
		/// </summary>
		RecordingDateTime RecordingDateTime{ get; set;}
	}
}
