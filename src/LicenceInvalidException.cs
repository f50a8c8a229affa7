using TalviTec.MediaDEPO.Framework;
using System;
using System.Runtime.Serialization;

namespace TalviTec.MediaDEPO.Author
{
    using System.Windows;

    /// <summary>
    /// 登録用データが異常と判断した場合に、スローする例外
    /// </summary>
    [Serializable]
    public class LicenceInvalidException : MdSystemException, ISerializable
    {
        /// <summary>
        /// Initializes a new instantce of the LicenceInvalidException class.
        /// </summary>
        public LicenceInvalidException()
        {
        }

        /// <summary>
        /// Initializes a new instantce of the LicenceInvalidException class.
        /// </summary>
        /// <param name="message">例外メッセージ</param>
        public LicenceInvalidException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instantce of the LicenceInvalidException class.
        /// </summary>
        /// <param name="message">例外メッセージ</param>
        /// <param name="inner">生成された例外</param>
        public LicenceInvalidException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instantce of the LicenceInvalidException class.
        /// </summary>
        /// <param name="info">A SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        public LicenceInvalidException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
