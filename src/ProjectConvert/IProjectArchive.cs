namespace TalviTec.MediaDEPO.Author.ProjectConvert
{
    /// <summary>
    /// プロジェクトフォルダとプロジェクトファイル(パック)を相互に変換するインターフェイスです。
    /// </summary>
    public interface IProjectArchive
    {
        /// <summary>
        /// プロジェクトフォルダをプロジェクトファイルにパックします。
        /// </summary>
        void Archive(string projectFolderPath, string projectFilePath);

        /// <summary>
        /// プロジェクトファイルを作業フォルダの下の新しいフォルダに展開し、そのパスを返します。
        /// </summary>
        string Extract(string projectFilePath);

        /// <summary>
        /// 実行中のパック、展開を中断します。
        /// </summary>
        void Abort();
    }
}
