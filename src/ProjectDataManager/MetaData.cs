using System;
using System.Data.SqlTypes;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// 記録時間・作業時間データ管理クラス <br />
    /// </summary>
    public class MetaData : DataManagerBase, IMetaData
    {
        private Int32 user1DefaultValue = -1;       // ■A7 User1規定値 暫定 2007.07.27
        private Int32 user2DefaultValue = -1;       // ■A7 User2規定値 暫定 2007.07.27

        public MetaData()
        {
            // The base class uses this path and the option object to load and save this data; both
            // must be set before defaults are applied.
            this.xmlLowerPath = AuthorMiddleRsc.META_XML_LOWER_PATH;
            this.option = new MetaDataItem();
	        // ■A7 デフォルト値設定 暫定 2007.07.27
            SetDefaultValue();
        }

        protected override void PostLoad()
        {
            // Defaults are applied again after loading because the loaded data replaces the item
            // set in the constructor and may lack User1 or User2.
            base.PostLoad ();
            // ■A7 デフォルト値設定 暫定 2007.07.27
            SetDefaultValue();
        }

        #region イベントハンドラ関連

        /// <summary>
        /// 以下のオブジェクトに対するイベントの処理状態を管理するためのイベントを示します。 <br />
        /// このイベントに対するハンドラはインスタンスメソッド UpdateMetaDataItem で起動されます。 <br />
        /// </summary>
        public event MetaDataItemUpdatedEventHandler MetaDataItemUpdated;

        #region プロパティ
        /// <summary>
        /// メタ情報項目を取得します。 <br />
        /// (成功が確約されている操作ではありません。コール後成果物を チェックしなければ成果が望めません。)
        /// </summary>
        public MetaDataItem MetaDataItem
        {
            get
            {
                // Returns a copy built by round-tripping the stored item through XML, so callers
                // can change it without touching the stored state; every read builds a new object.
                MetaDataItem metaItem = new MetaDataItem();
                metaItem.Parse(option.ToXml());
                return metaItem;
            }
        }
        #endregion
        
        #region メソッド
        /// <summary>
        /// メタ情報項目の更新をします。
        /// 例外はフレームワークでキャッチするとユーザに通知される。
        /// (成功が確約されている操作ではありません。コール後成果物をチェックしなければ成果が望めません。)
        /// </summary>
        public void UpdateMetaDataItem( MetaDataItem metaDataItem )
        {
            if (metaDataItem == null)
            {
                throw new MdParameterException(String.Format(AuthorMiddleRsc.MSG_EX_ARG_NULL, "")); 
            }

            /* 入力値検証 */
            ValidateTitle(metaDataItem.Title);
            // All checks run before anything is stored, so a failed check leaves the stored item,
            // the listeners and the changed flag untouched.
            ValidateAuthor(metaDataItem.Author);
            ValidateCopyright(metaDataItem.Copyright);
            ValidateDescription(metaDataItem.Description);
            ValidateKeywords(metaDataItem.Keywords);
            ValidateUser3(metaDataItem.User3);
            ValidateUser4(metaDataItem.User4);
            ValidateUser5(metaDataItem.User5);
            ValidateUser6(metaDataItem.User6);
            ValidateUser7(metaDataItem.User7);
            ValidateUser8(metaDataItem.User8);
            ValidateUser9(metaDataItem.User9);
            ValidateUser10(metaDataItem.User10);
	        // ■A7 Null値のチェックもいれる 暫定 2007.08.02
            if (metaDataItem.User11 is DateTime)
            {
                // User11 to User13 may be null or not a DateTime; only DateTime values are
                // checked, anything else is stored unchecked.
                ValidateUser11((DateTime)(metaDataItem.User11));
            }
            if (metaDataItem.User12 is DateTime)
            {
                ValidateUser12((DateTime)(metaDataItem.User12));
            }
            if (metaDataItem.User13 is DateTime)
            {
                ValidateUser13((DateTime)(metaDataItem.User13));
            }

            /* データ保存 */
            option.Parse(metaDataItem.ToXml());

            // クローンを送る
            MetaDataItem sendItem = new MetaDataItem();
            // Listeners get their own copy, separate from both the caller's item and the stored
            // one, so changes made by a handler reach neither.
            sendItem.Parse(metaDataItem.ToXml());

            // イベント発火
            OnMetaDataItemUpdated(sendItem);

            // The project is marked changed only after storing and notifying; if a handler throws,
            // the data is already stored but the flag is not set.
            SetDirty(true);
        }

        // ■A7 デフォルト値設定 暫定 2007.07.27
        private void SetDefaultValue()
        {
            // The local name shadows the field; the cast is needed because the field is typed by
            // the base class.
            MetaDataItem option = (MetaDataItem)(this.option);
            // Only missing values are filled, so a User1 or User2 loaded from the project file is
            // kept; -1 is used only when nothing was stored.
            if (option.User1 == null)
            {
                option.User1 = user1DefaultValue;
            }
            if (option.User2 == null)
            {
                option.User2 = user2DefaultValue;
            }
        }

        /// <summary>
        /// MetaDataItemUpdated イベントを発生させるメソッドです。
        /// </summary>
        protected void OnMetaDataItemUpdated(MetaDataItem metaDataItem)
        {
            // With no subscribers the event field is null, so it is checked before invoking.
            if (null != MetaDataItemUpdated)
            {
                MetaDataItemUpdated(this, new MetaDataItemUpdatedEventArgs(metaDataItem));
            }
        }

        #endregion
        #endregion

        #region validator
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「タイトル」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="title">メタ情報項目「タイトル」としての適切性を検証する文字列</param>
        public static void ValidateTitle(string title)
        {
            // Title is the only required text: null or empty fails, as does more than 255
            // characters, giving a range of 1 to 255.
            if (title == null || title.Length == 0 || (255 < title.Length))
            {
                throw new MdParameterException(String.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MIN_MAX, AuthorMiddleRsc.META_TITLE, 1, 255));
            }
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「制作者」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="author">メタ情報項目「制作者」としての適切性を検証する文字列</param>
        public static void ValidateAuthor(string author)
        {
            ValidateStringLength(author, AuthorMiddleRsc.META_AUTHOR, 255);
        }
        
        /// <summary>
        /// 受領した文字列のながさを検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="testee">適切性を検証する文字列</param>
        /// <param name="label">例外出力メッセージで使用されるプロパティ名称</param>
        /// <param name="maxLength">testee 受領可能な最大長</param>
        private static void ValidateStringLength(string testee, string label, int maxLength)
        {
            // Null passes here, so every field using this check except the title is optional; only
            // length above maxLength fails, e.g. 256 characters against 255.
            if (testee != null && maxLength < testee.Length)
            {
                throw new MdParameterException(String.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX, label, maxLength));
            }
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「著作権情報」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="copyright">メタ情報項目「著作権情報」としての適切性を検証する文字列</param>
        public static void ValidateCopyright(string copyright)
        {
            ValidateStringLength(copyright, AuthorMiddleRsc.META_COPYRIGHT, 255);
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「概要」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="description">メタ情報項目「概要」としての適切性を検証する文字列</param>
        public static void ValidateDescription(string description)
        {
            ValidateStringLength(description, AuthorMiddleRsc.META_DESCRIPTION, 255);
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「キーワード」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="keywords">メタ情報項目「キーワード」としての適切性を検証する文字列</param>
        public static void ValidateKeywords(string keywords)
        {
            ValidateStringLength(keywords, AuthorMiddleRsc.META_KEYWORDS, 255);
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「ユーザ3」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user3">メタ情報項目「ユーザ3」としての適切性を検証する文字列</param>
        public static void ValidateUser3(string user3)
        {
            ValidateUserX(user3, 3);
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「ユーザ4」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user4">メタ情報項目「ユーザ4」としての適切性を検証する文字列</param>
        public static void ValidateUser4(string user4)
        {
            ValidateUserX(user4, 4);
        }

        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「ユーザX」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="testee">適切性を検証する文字列</param>
        /// <param name="numLabel">例外メッセージ用数値</param>
        private static void ValidateUserX(string testee, int numLabel)
        {
            // The label is built from META_USER plus the number, e.g. suffix 7 for User7. User3
            // allows 255 characters and User4 to User10 allow 512.
            switch (numLabel)
            {
                case 3:
                    ValidateStringLength(testee, AuthorMiddleRsc.META_USER + numLabel, 255);
                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    ValidateStringLength(testee, AuthorMiddleRsc.META_USER + numLabel, 512);
                    break;
                default:
                    // Numbers outside 3 to 10 are not checked at all, so a new user field needs
                    // its own case here.
                    return;
            }
        }

        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「ユーザ5」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user5">メタ情報項目「ユーザ5」としての適切性を検証する文字列</param>
        public static void ValidateUser5(string user5)
        {
            ValidateUserX(user5, 5);
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「ユーザ6」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user6">メタ情報項目「ユーザ6」としての適切性を検証する文字列</param>
        public static void ValidateUser6(string user6)
        {
            ValidateUserX(user6, 6);
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「ユーザ7」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user7">メタ情報項目「ユーザ7」としての適切性を検証する文字列</param>
        public static void ValidateUser7(string user7)
        {
            ValidateUserX(user7, 7);
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「ユーザ8」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user8">メタ情報項目「ユーザ8」としての適切性を検証する文字列</param>
        public static void ValidateUser8(string user8)
        {
            ValidateUserX(user8, 8);
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「ユーザ9」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user9">メタ情報項目「ユーザ9」としての適切性を検証する文字列</param>
        public static void ValidateUser9(string user9)
        {
            ValidateUserX(user9, 9);
        }
        
        /// <summary>
        /// 受領した文字列を検証し、メタ情報項目「ユーザ10」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user10">メタ情報項目「ユーザ10」としての適切性を検証する文字列</param>
        public static void ValidateUser10(string user10)
        {
            ValidateUserX(user10, 10);
        }
        
        /// <summary>
        /// 受領したDateTimeを検証し、メタ情報項目「ユーザ11」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user11">メタ情報項目「ユーザ11」としての適切性を検証するDateTime</param>
        public static void ValidateUser11(DateTime user11)
        {
            ValidateUserXOfSqlDateType(user11, 11);
        }

        /// <summary>
        /// 受領したDateTimeを検証し、メタ情報項目「ユーザX」としての適切性を検証します。 <br/>
        /// (SqlDateTime の範囲外の DateTime だった場合のエラー)  <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="userX">適切性を検証するDateTime</param>
        /// <param name="numLabel">例外メッセージ用数値</param>
        private static void ValidateUserXOfSqlDateType(DateTime userX, int numLabel)
        {
            try
            {
                // The SqlDateTime constructor is used only as a range check; it throws for dates
                // outside the SQL Server datetime range, which starts at year 1753, so e.g.
                // DateTime.MinValue is rejected.
                new SqlDateTime(userX);
            }
            catch (Exception)
            {
                // Any exception from the conversion is reported as the same parameter error naming
                // the field, e.g. User12.
                throw new MdParameterException(String.Format(AuthorMiddleRsc.MSG_EX_INVALID_SQL_DATETYPE, AuthorMiddleRsc.META_USER + numLabel));
            }
        }

        /// <summary>
        /// 受領したDateTimeを検証し、メタ情報項目「ユーザ12」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user12">メタ情報項目「ユーザ12」としての適切性を検証するDateTime</param>
        public static void ValidateUser12(DateTime user12)
        {
            ValidateUserXOfSqlDateType(user12, 12);
        }
        
        /// <summary>
        /// 受領したDateTimeを検証し、メタ情報項目「ユーザ13」としての適切性を検証します。 <br/>
        /// 適切ではないとき、プログラミングエラーを通知するプログラミングエラー例外を throw します。 <br/>
        /// </summary>
        /// <param name="user13">メタ情報項目「ユーザ13」としての適切性を検証するDateTime</param>
        public static void ValidateUser13(DateTime user13)
        {
            ValidateUserXOfSqlDateType(user13, 13);
        }
        #endregion
    }
}
