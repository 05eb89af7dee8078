using System;
using System.Runtime.Serialization;

namespace QuadaRel.Core.Exceptions
{
    /// <summary>
    /// Catch this type to handle only a missing tax rate.
    /// </summary>
    public class TaxNotFoundException : Exception
    {
        public TaxNotFoundException() : base() { }
        public TaxNotFoundException(string message) : base(message) { }
        /// <summary>
        /// Keeps the underlying failure as InnerException, preserving its stack trace.
        /// </summary>
        public TaxNotFoundException(string message, System.Exception innerException) : base(message, innerException) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected TaxNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

}
