using System;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.Encode
{
    /// <summary>
    /// AutoCE処理における例外の発生時に通知する例外クラスです。
    /// </summary>
    [Serializable]
    public class CaptureEncodeException : MdApplicationException
    {
        /// <summary>
        /// <see cref="CaptureEncodeException" /> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public CaptureEncodeException()
            : base()
        {

        }

        /// <summary>
        /// 指定したエラー メッセージを使用して、<see cref="CaptureEncodeException" /> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">例外の原因を説明するメッセージ。</param>
        public CaptureEncodeException(string message)
            : base(message)
        {

        }


        /// <summary>
        /// 指定したエラー メッセージと、この例外の原因である内部例外への参照を使用して、<see cref="CaptureEncodeException" /> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">例外の原因を説明するエラー メッセージ。</param>
        /// <param name="inner">現在の例外の原因である例外。inner パラメータが null 参照の場合、現在の例外は InnerException プロパティで既定値である null 参照を返します。</param>
        public CaptureEncodeException(string message, Exception inner)
            : base(message, inner)
        {

        }

        /// <summary>
        /// シリアル化されたデータを使用して、CaptureEncodeException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="info">オブジェクト データを保持して、例外に関する情報を表す SerializationInfo。</param>
        /// <param name="context">転送元または転送先の情報を含んでいる StreamingContext。</param>
        public CaptureEncodeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
