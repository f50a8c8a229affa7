using System;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.DafConvert
{
    /// <summary>
    /// DAF(デジタルアーカイブファイル)を作成するインターフェイスです。
    /// </summary>
    public interface IDafConvert : IDisposable
    {
        /// <summary>
        /// パックされたプロジェクトファイルからDAFを作成します。
        /// </summary>
        void CreateDafFromProject(string dafFilePath, string workFolder, ConvertParameter convertParameter, string projectFilePath);

        /// <summary>
        /// 動画ファイルとメタデータからDAFを作成します。
        /// </summary>
        void CreateDafFromVideo(string dafFilePath, string workFolder, ConvertParameter convertParameter, string videoFilePath, MetaDataItem metaData);

        /// <summary>
        /// 実行中の作成を中断します。
        /// </summary>
        void Abort();

        /// <summary>
        /// 作成が進んだときに発生します。
        /// </summary>
        event EventHandler<EventArgs> ProgressEvent;
    }

    /// <summary>
    /// DAF作成のパラメータです。
    /// </summary>
    [Serializable]
    public class ConvertParameter
    {
        /// <summary>出力プロファイルの番号(0はMP4のまま出力)</summary>
        public int ProfileNo { get; set; }

        /// <summary>スライダー画像の横幅</summary>
        public int SliderImageWidth { get; set; }

        /// <summary>インデックス語の種別</summary>
        public VoiceIndexType VoiceIndexType { get; set; }
    }
}
