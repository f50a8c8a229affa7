using System;
using System.Runtime.Serialization;

namespace TalviTec.MediaDEPO.Framework
{
    /// <summary>
    /// アプリケーションの処理で発生した例外の基底クラスです。
    /// </summary>
    [Serializable]
    public class MdApplicationException : ApplicationException
    {
        public MdApplicationException() { }
        public MdApplicationException(string message) : base(message) { }
        public MdApplicationException(string message, Exception inner) : base(message, inner) { }
        protected MdApplicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// システム(ファイル、環境)の異常で発生した例外の基底クラスです。
    /// </summary>
    [Serializable]
    public class MdSystemException : SystemException
    {
        public MdSystemException() { }
        public MdSystemException(string message) : base(message) { }
        public MdSystemException(string message, Exception inner) : base(message, inner) { }
        protected MdSystemException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// 引数の値が不正な場合の例外です。
    /// </summary>
    [Serializable]
    public class MdParameterException : MdApplicationException
    {
        public MdParameterException() { }
        public MdParameterException(string message) : base(message) { }
        public MdParameterException(string message, Exception inner) : base(message, inner) { }
        protected MdParameterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// 対象のデータが見つからない場合の例外です。
    /// </summary>
    [Serializable]
    public class MdDataNotFoundException : MdApplicationException
    {
        public MdDataNotFoundException() { }
        public MdDataNotFoundException(string message) : base(message) { }
        public MdDataNotFoundException(string message, Exception inner) : base(message, inner) { }
        protected MdDataNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// 許可されていない操作を行った場合の例外です。
    /// </summary>
    [Serializable]
    public class MdOperationForbiddenException : MdApplicationException
    {
        public MdOperationForbiddenException() { }
        public MdOperationForbiddenException(string message) : base(message) { }
        public MdOperationForbiddenException(string message, Exception inner) : base(message, inner) { }
        protected MdOperationForbiddenException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
