/*
 * Declares a serializable YamlException subtype whose constructors forward a message, start and
 * end marks, or an inner exception to the base.
 */
using System;

namespace YamlDotNet.Core
{
    [Serializable]
    public class AnchorNotFoundException : YamlException
    {
        public AnchorNotFoundException() { }
        public AnchorNotFoundException(string message) : base(message) { }
        public AnchorNotFoundException(Mark start, Mark end, string message) : base(start, end, message) { }
        public AnchorNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
