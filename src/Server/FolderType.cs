namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 素材とソースの格納先の種類です。値は素材種別(MaterialType)とソース種別(TypeId)に整数で保存されます。
    /// </summary>
    public enum FolderType
    {
        /// <summary>動画素材(Webメディア)</summary>
        WebMedia = 1,
        /// <summary>WMVファイル</summary>
        WmvFile = 3,
        /// <summary>WMVストリーミング(WMVファイルの格納先と同じ)</summary>
        WMVSTREAMING = WmvFile,
    }
}
