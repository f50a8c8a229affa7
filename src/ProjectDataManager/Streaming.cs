/*
 * Wraps an MdSource record as a streaming-media entry: id, title, description, folder type,
 * MIME-derived player type and bandwidth are read and written straight through to the wrapped
 * source. The full local path is kept in a field that is not serialized, while the source itself
 * stores only the file name. The internal constructor builds that local path from a project
 * folder, but only for WMV streaming sources. GetSourceClone and Clone build a new MdSource that
 * carries the plain fields plus four keyed data entries.
 */
using System;
using System.IO;
using TalviTec.MediaDEPO.Server;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// ストリーミング情報を保管する管理クラス
    /// </summary>
    [Serializable]
    public class Streaming : IStreaming, ISourceFile, ICloneable
    {
        /// <summary>
        /// 帯域のデータ項目Index
        /// </summary>
        private const String SOURCE_BAND_WIDTH_ID = "BandWidthId";

        /// <summary>
        /// Streaming情報の帯域をKeyにするとき
        /// </summary>
        private const String STREAM_BANDWIDTH_KEY = "BandWidthId";

        /// <summary>
        /// Streaming情報の幅をKeyにするとき
        /// </summary>
        private const String VIDEO_WIDTH_KEY = "VideoWidth";

        /// <summary>
        /// Streaming情報の高さをKeyにするとき
        /// </summary>
        private const String VIDEO_HEIGHT_KEY = "VideoHeight";

        /// <summary>
        /// Streaming情報のBitrateをKeyにするとき
        /// </summary>
        private const String STREAM_BITRATE_KEY = "Bitrate";

        /// <summary>
        /// Source管理
        /// </summary>
        private MdSource _source;

        /// <summary>
        /// URLの情報
        /// </summary>
        [NonSerialized]
        private String _url;

        /// <summary>
        /// Starts with an empty MdSource and no URL, so the properties work before any source is
        /// set; Clone relies on this and then replaces the source.
        /// </summary>
        public Streaming()
        {
            _source = new MdSource();
            _url = null;
        }

        /// <summary>
        /// ストリーム情報
        /// </summary>
        /// <param name="projectPath"></param>
        /// <param name="source"></param>
        internal Streaming(String projectPath, MdSource source)
            : this()
        {
            // The caller's MdSource is stored by reference, so later property writes on this
            // object change the caller's instance too.
            this.SetSource(source);

            FolderType folderType = ((FolderType)_source.TypeId);

            // Only WMV streaming sources get a local path; any other folder type leaves _url null
            // from the parameterless constructor.
            if (folderType == FolderType.WMVSTREAMING)
            {
                // For projectPath "C:\proj" and a source URL of "a.wmv", the result is C:\proj,
                // then the WMV sub-folder resource path, then a.wmv. If the source URL is itself
                // rooted, Path.Combine returns it unchanged.
                SetUrl(Path.Combine(Path.Combine(projectPath, AuthorMiddleRsc.WMV_FOLDER_LOWER_PATH), _source.URL));
            }
        }

        /// <summary>
        /// Copies the fields into a new MdSource instead of sharing _source. Of the keyed data,
        /// only the bandwidth, video width, video height and bitrate entries are carried over.
        /// </summary>
        public MdSource GetSourceClone()
        {

            MdSource retSource = new MdSource();
            retSource.Description = _source.Description;
            retSource.MimeType = _source.MimeType;
            retSource.SourceId = _source.SourceId;
            retSource.Title = _source.Title;
            retSource.TypeId = _source.TypeId;
            retSource.URL = _source.URL;

            // Each key is copied only when present, so a missing bandwidth entry stays missing on
            // the copy and BandWidthType there still falls back to Middle.
            Object data = _source.GetData(SOURCE_BAND_WIDTH_ID);

            if (data != null)
            {
                retSource.SetData(SOURCE_BAND_WIDTH_ID, data);
            }

            Object data1 = _source.GetData(VIDEO_WIDTH_KEY);

            if (data1 != null)
            {
                retSource.SetData(VIDEO_WIDTH_KEY, data1);
            }

            Object data2 = _source.GetData(VIDEO_HEIGHT_KEY);

            if (data2 != null)
            {
                retSource.SetData(VIDEO_HEIGHT_KEY, data2);
            }

            Object data3 = _source.GetData(STREAM_BITRATE_KEY);

            if (data3 != null)
            {
                retSource.SetData(STREAM_BITRATE_KEY, data3);
            }

            return retSource;
        }

        /// <summary>
        /// 内部データソースを設定する
        /// </summary>
        /// <param name="source"></param>
        internal void SetSource(MdSource source)
        {
            // Stores the reference as given, with no copy made.
            _source = source;
        }

        /// <summary>
        /// URLを設定する
        /// </summary>
        /// <param name="url"></param>
        internal void SetUrl(String url)
        {
            // Sets only the local path and leaves _source.URL untouched, unlike the Url setter;
            // the constructor and Clone use it because their source already holds the file name.
            _url = url;
        }

        #region IStreaming メンバ
        /// <summary>
        /// ID
        /// </summary>
        public Int32 Id
        {
            get
            {
                return _source.SourceId;
            }
            set
            {
                _source.SourceId = value;
            }
        }

        /// <summary>
        /// タイトル
        /// </summary>
        public String Title
        {
            get
            {
                return _source.Title;
            }
            set
            {
                _source.Title = value;
            }
        }

        /// <summary>
        /// 説明
        /// </summary>
        public String Description
        {
            get
            {
                return _source.Description;
            }
            set
            {
                _source.Description = value;
            }
        }

        /// <summary>
        /// フォルダタイプ
        /// </summary>
        public FolderType FolderType
        {
            get
            {
                return (FolderType)_source.TypeId;
            }
            set
            {
                // Any value other than WMVSTREAMING throws MdParameterException before TypeId is
                // changed, so this setter can only assign that one type.
                if (FolderType.WMVSTREAMING != value)
                {
                    throw new MdParameterException("invalid FolderType.");
                }

                _source.TypeId = (Int32)value;
            }
        }

        /// <summary>
        /// URL
        /// </summary>
        public String Url
        {
            get
            {
                return _url;
            }
            set
            {
                SetUrl(value);
                // The source keeps just the file name: setting "C:\proj\wmv\a.wmv" stores "a.wmv"
                // in _source.URL, while the getter still returns the full path.
                _source.URL = Path.GetFileName(_url);
            }
        }

        /// <summary>
        /// PlayerType
        /// </summary>
        public PlayerType PlayerType
        {
            get
            {
                // Unrecognised MIME strings read as Unknown; a null MimeType reaches ToLower in
                // ConvertToPlayerType and throws there.
                return ConvertToPlayerType(_source.MimeType);
            }
            set
            {
                _source.MimeType = ConvertToMimeType(value);
            }
        }

        /// <summary>
        /// BandWidth
        /// </summary>
        public BandWidthType BandWidthType
        {
            get
            {
                // A source with no bandwidth entry reports Middle. Otherwise the Int32 written by
                // the setter is cast back to the enum.
                if (_source.GetData(SOURCE_BAND_WIDTH_ID) == null)
                {
                    return BandWidthType.Middle;
                }
                else
                {
                    return (BandWidthType)_source.GetData(SOURCE_BAND_WIDTH_ID);
                }
            }
            set
            {
                // Stored as a plain Int32 under the same key that GetSourceClone copies.
                _source.SetData(SOURCE_BAND_WIDTH_ID, (Int32)value);
            }
        }

        #endregion

        /// <summary>
        /// MimeTypeからPlayerTypeに変換する。
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        private PlayerType ConvertToPlayerType(String mimeType)
        {
            // Both sides are lower-cased, so the match ignores case; if nothing matches, the
            // result stays Unknown.
            PlayerType retType = PlayerType.Unknown;

            if (AuthorMiddleRsc.MIME_WMV.ToLower() == mimeType.ToLower())
            {
                retType = PlayerType.WindowsMedia;
            }
            else if (AuthorMiddleRsc.MIME_RM.ToLower() == mimeType.ToLower())
            {
                retType = PlayerType.Real;
            }
            else if (AuthorMiddleRsc.MIME_QT.ToLower() == mimeType.ToLower())
            {
                retType = PlayerType.QuickTime;
            }

            return retType;
        }

        /// <summary>
        /// PlayerTypeからMimeTypeに変換する。
        /// </summary>
        /// <param name="playerType"></param>
        /// <returns></returns>
        private String ConvertToMimeType(PlayerType playerType)
        {
            String retMimeType = String.Empty;
            // WindowsMedia gives the lower-cased WMV MIME constant, which ConvertToPlayerType maps
            // back to WindowsMedia. Unknown or any unlisted value yields String.Empty.
            switch (playerType)
            {
                case PlayerType.WindowsMedia:
                    retMimeType = AuthorMiddleRsc.MIME_WMV.ToLower();
                    break;
                case PlayerType.Real:
                    retMimeType = AuthorMiddleRsc.MIME_RM.ToLower();
                    break;
                case PlayerType.QuickTime:
                    retMimeType = AuthorMiddleRsc.MIME_QT.ToLower();
                    break;
                default:
                    break;
            }
            return retMimeType;
        }

        #region ICloneable メンバ

        /// <summary>
        /// Builds the copy through GetSourceClone, so the clone gets its own MdSource and later
        /// edits do not reach this instance's source. The URL string is shared, which works because
        /// strings are immutable.
        /// </summary>
        public Object Clone()
        {
            Streaming clone = new Streaming();
            clone.SetSource(this.GetSourceClone());
            clone.SetUrl(_url);

            return clone;
        }

        #endregion
    }
}
