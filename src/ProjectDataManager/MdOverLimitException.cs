/*
 * Declares a serializable exception that adds nothing to MdApplicationException but its own type,
 * so callers can catch it apart; each constructor hands its arguments straight to the base.
 */
using System;
using System.Runtime.Serialization;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    [Serializable]
    public class MdOverLimitException : MdApplicationException
    {
        public MdOverLimitException() {}
        
        public MdOverLimitException(string message)
            : base(message){}
        
        public MdOverLimitException(string message, Exception inner)
            : base(message, inner){}
        
        /// <summary>
        /// Rebuilds the exception from serialized data.
        /// </summary>
        public MdOverLimitException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
