/*
 * Exception type with the usual four constructors. It is marked serializable so instances can be
 * written out and restored through the protected constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Selletec.ErpLink.Navision
{
    [Serializable]
    public class RequiredRecordNotFoundException : Exception
    {
        public RequiredRecordNotFoundException()
        {
        }

        public RequiredRecordNotFoundException(string message)
            : base(message)
        {
        }

        public RequiredRecordNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The runtime calls this while deserializing, and the base Exception restores the stored
        /// message and inner exception.
        /// </summary>
        protected RequiredRecordNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
