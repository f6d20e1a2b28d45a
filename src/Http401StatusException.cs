/*
 * Exception that Http.Post throws when the server answers 401, with the usual constructor set.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;

namespace ModDownloader {
	[Serializable]
	internal class Http401StatusException: Exception {
		public Http401StatusException() {
		}

        public Http401StatusException(string message)
            : base(message) {
        }

        public Http401StatusException(string message, Exception innerException)
            : base(message, innerException) {
        }

		/// <summary>
		/// Serialization constructor, used when the exception is deserialized.
		/// </summary>
		protected Http401StatusException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
		}
	}
}
