using TalviTec.MediaDEPO.Framework;
using System;
using System.Runtime.Serialization;

namespace TalviTec.MediaDEPO.Author
{
    using System.Windows;

    /// <summary>
    /// Licenceファイルが存在しない場合に、スローされる例外です。
    /// </summary>
    [Serializable]
    public class LicenceNotFoundException : MdSystemException, ISerializable
    {
        /// <summary>
        /// Initializes a new instantce of the LicenceNotFoundException class.
        /// </summary>
        public LicenceNotFoundException()
        {
        }

        /// <summary>
        /// Initializes a new instantce of the LicenceNotFoundException class.
        /// </summary>
        /// <param name="message">例外メッセージ</param>
        public LicenceNotFoundException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instantce of the LicenceNotFoundException class.
        /// </summary>
        /// <param name="message">例外メッセージ</param>
        /// <param name="inner">生成された例外</param>
        public LicenceNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instantce of the LicenceNotFoundException class.
        /// </summary>
        /// <param name="info">A SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        public LicenceNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
