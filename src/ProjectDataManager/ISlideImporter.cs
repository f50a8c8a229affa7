using TalviTec.MediaDEPO.Server;
using System.Diagnostics.CodeAnalysis;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// スライド情報をとりこむクラス
	/// </summary>
	public interface ISlideImporter
	{
		/// <summary>
		/// 指定したスライド情報にスライドIDを付加して返します
		/// 作成したスライド情報の全ページ（サムネイル含む）は既にローカルで
		/// 使用可能な状態です。
		/// </summary>
		/// <param name="syncSlide">取り込み対象のスライド</param>
		/// <param name="maxCount">作成する素材の最大量</param>
		/// <returns>スライドIDが割り振られたスライドデータ</returns>
		ISyncSlide Import( ISyncSlide syncSlide, int maxCount );
	}
}
