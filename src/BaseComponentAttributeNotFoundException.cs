/*
 * Defines the exception NewBCType throws when a bc:Type node has no attribute collection or lacks
 * its Id or Version attribute; ParseBCNode catches it and returns an error status.
 */
using System;
using System.Runtime.Serialization;

namespace eventDecoderApp
{
    public class BaseComponentAttributeNotFoundException : Exception
    {
        public BaseComponentAttributeNotFoundException()
            : base() { }

        public BaseComponentAttributeNotFoundException(String message)
            : base(message)
        { }

        public BaseComponentAttributeNotFoundException(String message, Exception inner)
            : base(message, inner)
        { }

        protected BaseComponentAttributeNotFoundException(SerializationInfo info,
            StreamingContext context)
        {

        }
    
    }
}
