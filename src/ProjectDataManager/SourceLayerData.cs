/*
 * Holds the state of one source layer: its id, source type, whether its video and attached audio
 * are output, and its SourceInfo. HasSource, HasVideo and HasAudio are derived from that
 * SourceInfo by null-checking each level in turn. Two EventArgs classes carry either one layer,
 * optionally with a span or an InfoId, or an array of layers to event handlers.
 */
#region using
using System;
#endregion

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	#region イベント
	/// <summary>SourceLayerUpdatedイベントクラス</summary>
	public class SourceLayerUpdatedEventArgs:EventArgs
	{
	    /// <summary>
	    /// Each constructor fills only the fields it takes: built with a span, InfoId stays 0;
	    /// built with an id, Info stays null; so handlers must know which constructor the raiser
	    /// used.
	    /// </summary>
	    private readonly SourceLayerData _sourceLayer;
        /// <summary>個々の入力の時間情報</summary>
        private readonly ValidateTimeInfo _info;
        /// <summary>InfoId</summary>
        private readonly int _infoId;
		
		/// <summary>constructor</summary>
		/// <param name="sourceLayer">SourceLayer情報</param>
		public SourceLayerUpdatedEventArgs(SourceLayerData sourceLayer)
		{
			_sourceLayer = sourceLayer;
		}

        /// <summary>constructor</summary>
        /// <param name="sourceLayer">SourceLayer情報</param>
        /// <param name="info">Info情報</param>
        public SourceLayerUpdatedEventArgs(SourceLayerData sourceLayer, ValidateTimeInfo info)
        {
            _sourceLayer = sourceLayer;
            _info = info;
        }

        /// <summary>constructor</summary>
        /// <param name="sourceLayer">SourceLayer情報</param>
        /// <param name="infoId">InfoId</param>
        public SourceLayerUpdatedEventArgs(SourceLayerData sourceLayer, int infoId)
        {
            _sourceLayer = sourceLayer;
            _infoId = infoId;
        }

		/// <summary>SourceLayer</summary>
		public SourceLayerData SourceLayer
		{
		    get { return _sourceLayer; }
		}

        /// <summary>Info</summary>
        public ValidateTimeInfo Info
        {
            get { return _info; }
        }

        /// <summary>InfoId</summary>
        public int InfoId
        {
            get { return _infoId; }
        }
	}

	/// <summary>SourceLayersUpdatedイベントクラス</summary>
	public class SourceLayersUpdatedEventArgs:EventArgs
	{
		/// <summary>
		/// The array reference is stored as given, so later changes to its elements by the raiser
		/// are seen by handlers.
		/// </summary>
		private readonly SourceLayerData[] _sourceLayers;

		/// <summary>constructor</summary>
		/// <param name="sourceLayers">SourceLayer情報</param>
		public SourceLayersUpdatedEventArgs(SourceLayerData[] sourceLayers)
		{
			_sourceLayers = sourceLayers;
		}

		/// <summary>SourceLayers</summary>
		public SourceLayerData[] SourceLayers
		{
			get{ return _sourceLayers; }
		}
	}
	#endregion

	/// <summary>SourceLayerData保持クラス</summary>
	public class SourceLayerData
	{
		#region private変数
        /// <summary>動画付属音声</summary>
		private bool isOutputAudio = true;
        /// <summary>動画映像</summary>
		private bool isOutputVideo = true;
		/// <summary>ソース追加情報</summary>
		private SourceInfo sourceInfo = new SourceInfo();
		#endregion

		#region constructor
		/// <summary>デフォルトconstructor</summary>
		public SourceLayerData()
		{
			// A new layer is a video layer with id 0, both output flags true and an empty
			// SourceInfo whose span list has no entries, so HasSource starts false.
			SourceType = SourceType.Video;
			LayerId = 0;
		}

		#endregion

		#region プロパティ
		/// <summary>レイヤー番号</summary>
		public int LayerId {get;set;}

		/// <summary>ソースタイプ</summary>
        public SourceType SourceType { get; set; }
        /// <summary>動画映像</summary>
		public bool IsOutputVideo
		{
			// The output flags are independent of HasVideo and HasAudio: a layer can be marked to
			// output video even when its SourceData reports none.
			get { return isOutputVideo; }
			set { isOutputVideo = value; }
		}
        /// <summary>動画付属音声</summary>
		public bool IsOutputAudio 
		{ 
			get { return isOutputAudio; } 
			set { isOutputAudio = value; } 
		}

        /// <summary>ソース情報</summary>
        public SourceInfo SourceInfo
		{
			get { return sourceInfo; }
			set { sourceInfo = value; }
		}

        /// <summary>SourceInfo設定有無</summary>
        public bool HasSource
        {
            get
            {
                // Each level is checked because SourceInfo and its list can both be replaced with
                // null through setters; a layer counts as having a source only when at least one
                // span exists.
                if(SourceInfo == null) 
                {
                    return false;
                }
                if(SourceInfo.ValidateTimeInfoList == null)
                {
                    return false;
                }
                if(SourceInfo.ValidateTimeInfoList.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>映像データ設定有無</summary>
        public bool HasVideo
        {
            get
            {
                // False when SourceInfo or SourceData is null, otherwise the SourceData flag as it
                // was set; HasAudio below follows the same steps.
                if(SourceInfo == null) 
                {
                    return false;
                }
                if(SourceInfo.SourceData == null)
                {
                    return false;
                }
                return SourceInfo.SourceData.HasVideo;
            }
        }

        /// <summary>音声データ設定有無</summary>
        public bool HasAudio
        {
            get
            {
                if(SourceInfo == null) 
                {
                    return false;
                }
                if(SourceInfo.SourceData == null)
                {
                    return false;
                }
                return SourceInfo.SourceData.HasAudio;
            }
        }
		#endregion
	}
}
