/*
 * Holds one sticky-note command shown over a capture. Its command ID and referenced command ID are
 * fixed at construction, while its referenced capture ID can still change. It also carries start
 * and end positions, an X/Y position, a font size, text and a color choice. Like CaptureCommand,
 * it implements ICaptureCommand, but it reports CaptureCommandType.Tag and its own fixed name.
 * Color maps the TagColorType to one of three color code strings.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     付箋表示コマンド情報を保持します
    /// </summary>
    public class TagCommand : ICaptureCommand
    {
        #region 定数

        /// <summary>
        ///     黄色付箋　コード
        /// </summary>
        public const string YELLOW = "#FFFFD6";
        /// <summary>
        ///     青色付箋　コード
        /// </summary>
        public const string BLUE = "#C8C8FF";
        /// <summary>
        ///     黄緑色付箋　コード
        /// </summary>
        public const string LIME = "#DAFFDA";

        #endregion

        #region メンバー

        /// <summary>
        /// Holds the enum's default value until ColorType is set; Color falls back to the yellow
        /// code for any value it does not list.
        /// </summary>
        private TagColorType _colorType;                // 付箋列挙子
        private int _commandId;                         // コマンドID
        private long _endPosition;                      // 終了位置
        private int _fontSize;                          // フォントサイズ
        private int _referenceCaptureId;                // キャプチャID
        /// <summary>
        /// Fixed at construction, unlike the capture ID, which has a setter.
        /// </summary>
        private int _referenceCommandId;                // 参照コマンドID
        private long _startPosition;                    // 開始位置
        private string _text;                           // 付箋文字列
        /// <summary>
        /// X and Y are floats stored as given, with no range check.
        /// </summary>
        private float _x;                               // X座標
        private float _y;                               // Y座標

        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="commandId">コマンドID</param>
        /// <param name="referenceCaptureId">キャプチャID</param>
        /// <param name="referenceCommandId">参照コマンドID</param>
        public TagCommand(int commandId, int referenceCaptureId,int referenceCommandId)
        {
            // CommandId and ReferenceCommandId cannot change after this, while ReferenceCaptureId
            // can.
            _commandId = commandId;
            _referenceCaptureId = referenceCaptureId;
            _referenceCommandId = referenceCommandId;
        }

        #region プロパティ

        /// <summary>
        ///     参照コマンドIDを取得します
        /// </summary>
        public int ReferenceCommandId
        {
            get { return _referenceCommandId; }
        }

        /// <summary>
        ///     X座標を取得、設定します
        /// </summary>
        public float X
        {
            get { return _x; }
            set { _x = value; }
        }
        /// <summary>
        ///     Y座標を取得、設定します
        /// </summary>
        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }
        /// <summary>
        ///     フォントサイズを取得、設定します
        /// </summary>
        public int FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }
        /// <summary>
        ///     テキストを取得、設定します
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
        /// <summary>
        ///     付箋の種類（列挙体）を取得、設定します
        /// </summary>
        public TagColorType ColorType
        {
            get { return _colorType; }
            set { _colorType = value; }
        }
        /// <summary>
        ///     カラータイプに対応したカラーコード（付箋）を取得します
        /// </summary>
        public string Color
        {
            get 
            {
                // Yellow is the starting value, so both TagColorType.Yellow and any value outside
                // the three cases, such as an undefined integer cast to the enum, return YELLOW.
                // Only Blue and Lime replace it.
                string toColor = TagCommand.YELLOW;
                switch (_colorType)
                {
                    case TagColorType.Yellow:
                        break;
                    case TagColorType.Blue:
                        toColor = TagCommand.BLUE;
                        break;
                    case TagColorType.Lime:
                        toColor = TagCommand.LIME;
                        break;
                }
                return toColor;
            }
        }


        /// <summary>
        ///     コマンドIDを取得します
        /// </summary>
        public int CommandId
        {
            get { return _commandId; }
        }

        /// <summary>
        ///     キャプチャIDを取得、設定します。
        /// </summary>
        public int ReferenceCaptureId
        {
            get { return _referenceCaptureId; }
            set { _referenceCaptureId = value; }
        }

        /// <summary>
        ///     列挙名を取得します
        /// </summary>
        public string Name
        {
            get { return "付箋表示"; }
        }

        /// <summary>
        ///     開始位置を取得、設定します
        /// </summary>
        public long StartPosition
        {
            get { return _startPosition; }
            set { _startPosition = value; }
        }

        /// <summary>
        ///     終了位置を取得、設定します
        /// </summary>
        public long EndPosition
        {
            get { return _endPosition; }
            set { _endPosition = value; }
        }

        /// <summary>
        ///     表示時間を取得します
        /// </summary>
        public long Duration
        {
            // Derived the same way as CaptureCommand.Duration: start 2000 and end 5000 give 3000,
            // and a negative result is not prevented.
            get { return _endPosition - _startPosition; }
        }

        /// <summary>
        ///     コマンド列挙子を取得します
        /// </summary>
        public CaptureCommandType Type
        {
            // Differs from CaptureCommand only in this value, Name and the extra tag fields, which
            // lets consumers tell the two kinds apart.
            get { return CaptureCommandType.Tag; }
        }

        #endregion
    }
}
