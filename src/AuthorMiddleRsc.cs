/*
 * Holds the middle layer's string constants in one static class: relative paths inside a project
 * folder, profile folders and file patterns, date formats and MIME types, speech voice lists, item
 * names and message texts. Callers combine the path constants with a folder using Path.Combine, as
 * RealConvert does, so each value uses '/' and has no leading separator. The messages are
 * composite format strings; the caller fills their {0}, {1} and {2} slots, and a text with no slot
 * is used as it stands.
 */
namespace TalviTec.MediaDEPO.Author
{
	/// <summary>
	/// 中間層で使う文字列リソース(メッセージ、項目名、プロジェクト内のパス、設定値)です。
	/// パスはプロジェクトフォルダからの相対パスです。
	/// </summary>
	public static class AuthorMiddleRsc
	{
		#region プロジェクト内のパス
		/// <summary>
		/// When RealConvert packs a folder into a DAF, the first segment of an XML path becomes the
		/// DB entry type and the rest becomes the entry name, so project/project.xml gets type
		/// project and name project.xml. Only all-lowercase XML paths are stored this way, so these
		/// names must stay lowercase to remain DB entries.
		/// </summary>
		public const string PROJECT_XML_LOWER_PATH = "project/project.xml";
		public const string SOURCELAYERS_XML_LOWER_PATH = "project/sourcelayers.xml";
		public const string CAPTIONDATATABLE_XML_LOWER_PATH = "project/caption.xml";
		public const string MATERIAL_FOLDER_LOWER_PATH = "material";
		public const string MATERIAL_XML_LOWER_PATH = "material/material.xml";
		public const string META_XML_LOWER_PATH = "material/meta.xml";
		public const string SYNC_FOLDER_LOWER_PATH = "sync";
		public const string SYNC_XML_LOWER_PATH = "sync/sync.xml";
		public const string TIMEINDEX_XML_LOWER_PATH = "timeindex/timeindex.xml";
		public const string NARRATION_FOLDER_LOWER_PATH = "narration";
		public const string NARRATION_XML_LOWER_PATH = "narration/narration.xml";
		public const string DOC_FOLDER_LOWER_PATH = "doc";
		/// <summary>
		/// This has the same value as DOC_FOLDER_LOWER_PATH, so both resolve to one folder, and
		/// voice_image.xml sits beside the document files.
		/// </summary>
		public const string EASY_CAPTURE_FOLDER_LOWER_PATH = "doc";
		public const string EASY_CAPTURE_XML_LOWER_PATH = "doc/voice_image.xml";
		/// <summary>
		/// RealConvert writes the delivered video.mp4 or sound.mp4 into this folder and resolves
		/// relative media source paths against it, even though those files are MP4.
		/// </summary>
		public const string WMV_FOLDER_LOWER_PATH = "wmv";
		public const string QT_FOLDER_LOWER_PATH = "qt";
		public const string HELIX_FOLDER_LOWER_PATH = "helix";
		public const string MBASE_FOLDER_LOWER_PATH = "mbase";
		public const string VOICEINDEX_FOLDER_LOWER_PATH = "voiceindex";
		public const string WEB_FOLDER_LOWER_PATH = "web";
		public const string THUMB_FOLDER_LOWER_PATH = "thumb";
		#endregion

		#region プロファイル
		/// <summary>
		/// These profile folders are relative to whatever base the caller combines them with. The
		/// two search patterns below are file-name wildcards of the kind Directory.GetFiles
		/// accepts.
		/// </summary>
		public const string PROFILE_RELATIVE_PATH_DEPO_AUTHOR = "profile/author";
		public const string PROFILE_RELATIVE_PATH_LIVE_RECORDER = "profile/liverecorder";
		public const string PROFILE_RELATIVE_PATH_SCREEN = "profile/screen";
		public const string PROFILE_RELATIVE_PATH_SCREEN_AUDIO = "profile/screenaudio";
		public const string PROFILE_SEARCH_PATTERN = "*.prx";
		public const string PROFILE_SEARCH_PATTERN2 = "*.xml";
		#endregion

		#region 書式、MIME種別、話者
		/// <summary>
		/// These are custom .NET format strings. In the first, '/' and ':' are replaced by the
		/// culture's date and time separators. The second always gives 14 digits with no
		/// separators, so its strings sort in time order.
		/// </summary>
		public const string DATE_TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
		public const string DATE_TIME_FORMAT2 = "yyyyMMddHHmmss";
		public const string MIME_WMV = "video/x-ms-wmv";
		public const string MIME_RM = "application/vnd.rn-realmedia";
		public const string MIME_QT = "video/quicktime";
		/// <summary>
		/// The three talker lists are comma-separated and matched by position: the n-th key goes
		/// with the n-th language and the n-th gender. An entry added or removed in one list must
		/// be added or removed at the same place in the other two.
		/// </summary>
		public const string TTS_TALKER_LIST_KEY = "akari_16,seiji_16,en_us_female";
		public const string TTS_TALKER_LIST_LANGUAGE = "ja-JP,ja-JP,en-US";
		public const string TTS_TALKER_LIST_GENDER = "Female,Male,Female";
		#endregion

		#region 項目名
		/// <summary>
		/// These are item names shown to the user. The last three carry the MSG_EX_ prefix but hold
		/// item names, not whole messages.
		/// </summary>
		public const string META_TITLE = "タイトル";
		public const string META_AUTHOR = "作成者";
		public const string META_COPYRIGHT = "著作権";
		public const string META_DESCRIPTION = "概要";
		public const string META_KEYWORDS = "キーワード";
		public const string META_USER = "ユーザー項目";
		public const string DOC_TITLE = "ドキュメントのタイトル";
		public const string DOC_DESCRIPTION = "ドキュメントの概要";
		public const string SYNC_SLIDE_TITLE = "スライドのタイトル";
		public const string SYNC_PAGE_TITLE = "ページのタイトル";
		public const string SYNC_PAGE_TEXT = "ページのテキスト";
		public const string SYNC_PAGE_NOTE = "ページのノート";
		public const string SYNC_PAGE_URL = "ページのURL";
		public const string TIMEINDEX_TITLE = "目次のタイトル";
		public const string TIMEINDEX_DESCRIPTION = "目次の概要";
		public const string TIMEINDEX_POSITION = "目次の位置";
		public const string MSG_EX_STREAMING_PARAM_TITLE_FAIL = "ストリーミングのタイトル";
		public const string MSG_EX_STREAMING_PARAM_DESCRIPT_FAIL = "ストリーミングの概要";
		public const string MSG_EX_STREAMING_PARAM_URL_OVER = "ストリーミングのURL";
		#endregion

		#region メッセージ
		public const string INVALID_ENCODE_STATE = "エンコーダーの状態が不正です。";
		/// <summary>
		/// The {0} slot comes after the sentence, so the caller's text is appended to it.
		/// </summary>
		public const string MSG_EX_ARG_NULL = "引数がnullです。{0}";
		public const string MSG_EX_INVALID_STRING_LENGTH_MAX = "{0}は{1}文字以内で入力してください。";
		/// <summary>
		/// Takes three arguments in order: the item name, the minimum length and the maximum
		/// length. MSG_EX_INVALID_STRING_LENGTH_MAX takes only the first and last of these.
		/// </summary>
		public const string MSG_EX_INVALID_STRING_LENGTH_MIN_MAX = "{0}は{1}文字以上{2}文字以内で入力してください。";
		public const string MSG_EX_INVALID_LONG_MAX = "{0}は{1}以上の値を指定してください。";
		public const string MSG_EX_INVALID_SQL_DATETYPE = "{0}に指定できない日付です。";
		public const string MSG_EX_INVALID_ASYNC_OPERATION = "非同期処理の実行中は、この操作はできません。";
		public const string MSG_EX_METHOD_CALL_DISABLE_BEFORE_PROJECT_LOAD = "プロジェクトを読み込む前に、この操作はできません。";
		public const string MSG_EX_LOAD_XML_FAIL = "XMLファイルの読み込みに失敗しました。";
		public const string MSG_EX_LOAD_INVALID_XML = "XMLファイルの内容が不正です。";
		public const string MSG_EX_SAVE_XML_FAIL = "XMLファイルの保存に失敗しました。";
		public const string MSG_EX_FILE_NOT_FOUND = "ファイルが見つかりません。";
		public const string MSG_EX_FILE_NOT_READ = "ファイルを読み込めません。";
		public const string MSG_EX_FILE_NOT_WRITTEN = "ファイルを書き込めません。";
		public const string MSG_EX_FILE_COPY_FAILED = "ファイルのコピーに失敗しました。";
		public const string MSG_EX_IMG_BAD_FORMAT = "画像の形式が不正です。";
		public const string MSG_EX_IMG_NOT_JPEG = "JPEG形式の画像ではありません。({0})";
		public const string MSG_EX_IMPORT_PAGE_OVER = "取り込めるページ数の上限を超えています。";
		public const string MSG_EX_PPT_NOT_INSTALLED = "PowerPointがインストールされていません。";
		public const string MSG_EX_PPT_OPEN_FAIL = "PowerPointファイルを開けません。";
		public const string MSG_EX_PPT_INVALID_ANIMATION = "取り込めないアニメーションが含まれています。";
		public const string MSG_EX_PPT_INCLUDE_NO_SLIDE = "スライドが含まれていません。";
		public const string MSG_EX_SLIDE_NOT_FOUND = "スライドが見つかりません。";
		public const string MSG_EX_PAGE_NOT_FOUND = "ページが見つかりません。";
		public const string MSG_EX_PAGE_ORDER_INVALID = "ページの順序が不正です。";
		public const string MSG_EX_COMMAND_NOT_FOUND = "コマンドが見つかりません。";
		public const string MSG_EX_COMMAND_MINUS_POSITION = "コマンドの位置に負の値は指定できません。";
		/// <summary>
		/// The {0} slot is a number of hours that a command position must stay under; the script
		/// position message below takes the same kind of number.
		/// </summary>
		public const string MSG_EX_COMMAND_POSITION_OVER_LIMIT = "コマンドの位置は{0}時間未満で指定してください。";
		public const string MSG_EX_COMMAND_TYPE_NOT_CHANGE = "コマンドの種類は変更できません。";
		public const string MSG_EX_FISRT_COMMAND_NOT_PAGE = "最初のコマンドはページ切り替えコマンドにしてください。";
		public const string MSG_EX_FIRST_COMMAND_LIMITS_CHANGE = "最初のコマンドは変更、削除できません。";
		public const string MSG_EX_OFFSET_COMMAND_POS_OVER_LIMIT = "移動後のコマンドの位置が範囲を超えています。";
		public const string MSG_EX_ADD_SYNC_COMMAND_MAXCOUNT = "コマンドは{0}件まで登録できます。";
		public const string MSG_EX_ADD_SYNC_COMMAND_TOO_NEAR_NEIGHBOR = "{0}の近くに別のコマンドがあります。";
		public const string MSG_EX_ADD_SYNC_COMMAND_POINTER_URL_AND_VIDEO = "URLページと動画ページにはポインタを追加できません。";
		public const string MSG_EX_ADD_CAPTURE_COMMAND_MAXCOUNT = "キャプチャコマンドは{0}件まで登録できます。";
		public const string MSG_EX_ADD_CAPTURE_COMMAND_TOO_NEAR_NEIGHBOR = "{0}の近くに別のキャプチャコマンドがあります。";
		public const string MSG_EX_ADD_CAPTION_MAXCOUNT = "字幕は{0}件まで登録できます。";
		public const string MSG_EX_ADD_TIMEINDEX_MAXCOUNT = "目次は{0}件まで登録できます。";
		public const string MSG_EX_UPDATE_TIMEINDEX_NOID = "更新する目次が見つかりません。";
		/// <summary>
		/// The script messages cover the checks a command script must pass: a command at zero, no
		/// two commands at one position, positions under an hour limit, and a maximum command
		/// count.
		/// </summary>
		public const string MSG_EX_SCRIPT_COMMAND_NOT_INCLUDES_FIRST = "スクリプトに0:00:00.0のコマンドが含まれていません。";
		public const string MSG_EX_SCRIPT_COMMAND_POSITION_OVERLAPPED = "スクリプトに同じ位置のコマンドがあります。";
		public const string MSG_EX_SCRIPT_COMMAND_POS_OVER_LIMIT = "スクリプトのコマンドの位置は{0}時間未満で指定してください。";
		public const string MSG_EX_SCRIPT_COMMAND_TOO_MANY = "スクリプトのコマンドは{0}件までです。";
		public const string MSG_EX_STREAMING_COUNT_MIN = "ストリーミングは1件以上必要です。";
		public const string MSG_EX_STREAMING_NOT_FIND = "ストリーミングが見つかりません。";
		public const string MSG_EX_STREAMING_PARAM_PLAYER_FAIL = "{0}はこのプレーヤーで再生できません。";
		public const string MSG_EX_DOC_PATH_COPY_FAILED = "{0}のコピーに失敗しました。{1}";
		public const string MSG_EX_DOC_DIRECTORY_NOTFOUND = "フォルダが見つかりません。";
		public const string MSG_EX_DOC_PATH_NOTUSE_INTERNET = "{0}にはインターネットで使えない文字が含まれています。";
		public const string MSG_EX_CAPTURE_ENCODE_START_NOCODE = "エンコードを開始できません。{0}";
		public const string MSG_EX_CAPTURE_ENCODE_PAUSE_NOCODE = "エンコードを一時停止できません。{0}";
		public const string MSG_EX_CAPTURE_ENCODE_PROFILE_NULL = "プロファイルが指定されていません。";
		public const string MSG_EX_CAPTURE_ENCODE_OUTPUT_FILE_NULL = "出力ファイルが指定されていません。";
		public const string MSG_EX_CAPTURE_ENCODE_VIDEO_SOURCE_NULL = "映像デバイスが指定されていません。";
		public const string MSG_EX_CAPTURE_ENCODE_AUDIO_SOURCE_NULL = "音声デバイスが指定されていません。";
		public const string MSG_EX_CREATE_PROJECT_FAIL = "プロジェクトの作成に失敗しました。";
		public const string MSG_EX_CREATE_PROJECT_DISABLE_ON_ASYNC_OPERATION = "非同期処理の実行中は、プロジェクトを作成できません。";
		public const string MSG_EX_WORK_FOLDER_NOT_FOUND = "作業フォルダが見つかりません。";
		public const string MSG_EX_WORK_FOLDER_NO_WRITABLE = "作業フォルダに書き込めません。";
		public const string MSG_EX_PROJECT_FILE_PATH_NULL = "プロジェクトファイルのパスが指定されていません。";
		public const string MSG_EX_INVALID_PROJECT_FILE = "プロジェクトファイルが不正です。";
		public const string MSG_EX_GET_PROJECT_TYPE_FAIL = "プロジェクトの種別を取得できません。";
		public const string MSG_EX_GET_PROJECT_TYPE_FROM_DAF_FAIL = "DAFファイルからプロジェクトの種別を取得できません。";
		public const string MSG_EX_INVALID_DAF = "DAFファイルが不正です。";
		public const string MSG_EX_DAF_EXTRACT_FAILED = "DAFファイルの展開に失敗しました。{0}";
		/// <summary>
		/// These three messages end with an error code slot, so the caller passes the failing
		/// call's code as {0}.
		/// </summary>
		public const string MSG_EX_NARRATION_INIT_FAIL = "音声合成の初期化に失敗しました。(エラーコード: {0})";
		public const string MSG_EX_AUDIO_DEVICE_INIT_FAIL = "音声デバイスの初期化に失敗しました。(エラーコード: {0})";
		public const string MSG_EX_CREATE_NARRATION = "ナレーションの作成に失敗しました。(エラーコード: {0})";
		public const string MSG_EX_INVALID_NARRATION_TEXT = "ナレーションのテキストが不正です。";
		public const string MSG_EX_INVALID_BREAK_TIME = "無音の長さが不正です。";
		#endregion
	}
}
