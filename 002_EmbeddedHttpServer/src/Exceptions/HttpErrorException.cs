using System;
using System.Net;

namespace EmbeddedHttpServer.Exceptions
{
	/// <summary>
	/// Erreur rendue au client avec son code HTTP
	/// </summary>
	public class HttpErrorException : Exception
	{
		/// <summary>
		/// This is the status code sent to the client. The text is in Message.
		/// </summary>
		public readonly HttpStatusCode ErrorCode;

		public HttpErrorException(HttpStatusCode errorCode, string message) : base(message)
		{
			ErrorCode = errorCode;
		}
	}
}
