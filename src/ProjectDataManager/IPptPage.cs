using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	#region IPptPage
	/// <summary>
	/// 同時編集対象のPPTページを表すインターフェイスです。
	/// </summary>
	public interface IPptPage : IImgPage, ISyncPage, ICloneable, IComparable<ISyncPage>
	{
		/// <summary>
		/// PPTフレームのパスを取得する
		/// </summary>
		string PPTFramePath { get; }
	}
	#endregion
}
