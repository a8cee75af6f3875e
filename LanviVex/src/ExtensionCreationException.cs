/*
 * Exception carrying a message and an optional inner exception; the Serializable attribute and the
 * protected constructor let instances be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace LanviVex
{
    [Serializable]
    public class ExtensionCreationException : Exception
    {
        public ExtensionCreationException() { }
        public ExtensionCreationException(string message) : base(message) { }
        public ExtensionCreationException(string message, Exception inner) : base(message, inner) { }
        protected ExtensionCreationException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
