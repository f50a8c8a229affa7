namespace TalviTec.MediaDEPO.Framework
{
    /// <summary>
    /// DAFファイルのDBエントリ(テキスト)です。
    /// </summary>
    public class DafEntry
    {
        /// <summary>エントリの種別(展開先のフォルダ名)</summary>
        public string EntryType { get; set; }

        /// <summary>エントリ名(展開先のファイル名)</summary>
        public string EntryName { get; set; }
    }

    /// <summary>
    /// DAFファイルのファイルエントリ(バイナリ)です。
    /// </summary>
    public class DafFileEntry : DafEntry
    {
        /// <summary>エントリの副種別(種別の下のフォルダ、なければnull)</summary>
        public string SubType { get; set; }
    }
}
