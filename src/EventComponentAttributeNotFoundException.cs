/*
 * Defines the exception NewECEvent throws when an ec:Event node lacks attributes or its Id,
 * Version, Log or Source attribute; ParseECNode catches it and returns an error status.
 */
using System;
using System.Runtime.Serialization;

namespace eventDecoderApp
{
    public class EventComponentAttributeNotFoundException : Exception
    {
        public EventComponentAttributeNotFoundException()
            : base() { }

        public EventComponentAttributeNotFoundException(String message)
            : base(message)
        { }

        public EventComponentAttributeNotFoundException(String message, Exception inner)
            : base(message, inner)
        { }

        protected EventComponentAttributeNotFoundException(SerializationInfo info,
            StreamingContext context)
        {

        } 
    }
}
