/*
 * Defines the exception hierarchy for the application. Application-level errors derive from
 * MdApplicationException, which is an ApplicationException. Environment, file and archive errors
 * derive from MdSystemException, which is a SystemException. A caller can catch one base type to
 * handle a whole group, but a handler for MdApplicationException never sees MdZipException or
 * MdFileException. Every type is [Serializable] and has the protected (SerializationInfo,
 * StreamingContext) constructor, so it can be rebuilt when deserialized.
 */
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
        /// <summary>
        /// These constructors only pass the message and inner exception on to ApplicationException.
        /// The class adds no state of its own, so serialization needs no extra fields.
        /// </summary>
        public MdApplicationException() { }
        public MdApplicationException(string message) : base(message) { }
        public MdApplicationException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// A [Serializable] exception needs this constructor to be deserialized. Each subclass
        /// below repeats it and chains to this one.
        /// </summary>
        protected MdApplicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// システム(ファイル、環境)の異常で発生した例外の基底クラスです。
    /// </summary>
    [Serializable]
    public class MdSystemException : SystemException
    {
        /// <summary>
        /// Base type for environment failures. Because it derives from SystemException, handlers
        /// that catch only MdApplicationException do not see these errors.
        /// </summary>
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
        /// <summary>
        /// Has the same four constructor shapes as its base, so it can be raised with or without a
        /// message.
        /// </summary>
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

    /// <summary>
    /// 処理が中断された場合の例外です。
    /// </summary>
    [Serializable]
    public class AbortException : MdApplicationException
    {
        /// <summary>
        /// There is no parameterless constructor, so an abort always carries a message, as
        /// ProjectArchive's "ProjectArchive Aborted." does.
        /// </summary>
        public AbortException(string message) : base(message) { }
        public AbortException(string message, Exception inner) : base(message, inner) { }
        protected AbortException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// 引数が不正な場合の例外です。
    /// </summary>
    [Serializable]
    public class MdArgumentException : MdApplicationException
    {
        /// <summary>
        /// Unlike MdParameterException, which shares the same base, this type must be given a
        /// message.
        /// </summary>
        public MdArgumentException(string message) : base(message) { }
        public MdArgumentException(string message, Exception inner) : base(message, inner) { }
        protected MdArgumentException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// DAFファイルの形式が不正な場合の例外です。
    /// </summary>
    [Serializable]
    public class MdDafException : MdApplicationException
    {
        /// <summary>
        /// A malformed DAF file is reported as an application error, not a file or system error.
        /// </summary>
        public MdDafException(string message) : base(message) { }
        public MdDafException(string message, Exception inner) : base(message, inner) { }
        protected MdDafException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// 圧縮ファイルの読み書きに失敗した場合の例外です。
    /// </summary>
    [Serializable]
    public class MdZipException : MdSystemException
    {
        /// <summary>
        /// Archive failures are system errors. Catch MdSystemException or this type, because
        /// MdApplicationException handlers do not catch them.
        /// </summary>
        public MdZipException(string message) : base(message) { }
        public MdZipException(string message, Exception inner) : base(message, inner) { }
        protected MdZipException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// ファイルの読み書きに失敗した場合の例外です。
    /// </summary>
    [Serializable]
    public class MdFileException : MdSystemException
    {
        /// <summary>
        /// Shares MdSystemException with MdZipException, so one handler on the base type covers
        /// both.
        /// </summary>
        public MdFileException(string message) : base(message) { }
        public MdFileException(string message, Exception inner) : base(message, inner) { }
        protected MdFileException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
