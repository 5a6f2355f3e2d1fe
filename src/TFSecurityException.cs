using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Minerex.Financial.Framework.Security
{
    /// <summary>
    /// Base exception class for Minerex.Financial.Framework.Security exceptions
    /// </summary>
    [Serializable]
    public class TFSecurityException : Exception
	{
        /// <summary>
        /// Constructors
        /// </summary>
		public TFSecurityException() 
            : base()
		{
            // Every constructor, including the deserialization one, calls Log, so a rethrown or
            // deserialized exception is logged again.
            this.Log();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Minerex.Financial.Framework.Security.TFSecurityException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
		public TFSecurityException(string message) 
            : base (message)
		{
            this.Log();
		}
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Minerex.Financial.Framework.Security.TFSecurityException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public TFSecurityException(string message, Exception ex)
            : base (message, ex)
        {
            this.Log();
        }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
		protected TFSecurityException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
		{
            this.Log();
		}

        /// <summary>
        /// Writes the exception's type and message to the trace as an error.
        /// </summary>
        private void Log() {
            Trace.TraceError(String.Format(CultureInfo.InvariantCulture, "{0}: {1}", GetType().FullName, Message));
        }
	}

}
