/*
 * Carries a failed server call's request URI, status code, reason phrase and raw response body.
 * When the server reported its own exception, it also carries that exception's type name and stack
 * trace.
 */
using System;
using System.Net;

namespace Garnovo.BarcodeClient.Services
{
    /// <summary>
    /// A failed call to the barcode server, with what the server answered.
    /// </summary>
    public class ServiceException : Exception
    {
        /// <summary>
        /// Used when no server exception details are known: the exception type, server stack trace
        /// and inner exception all stay null.
        /// </summary>
        public ServiceException(string message, string requestUri, string responseContent, HttpStatusCode statusCode, string reasonPhrase)
            : this(message, requestUri, responseContent, statusCode, reasonPhrase, null, null, null)
        {
        }

        /// <summary>
        /// The inner exception is passed to Exception. ServerStackTrace holds the server-side
        /// trace, kept separate from this exception's own StackTrace.
        /// </summary>
        public ServiceException(string message, string requestUri, string responseContent, HttpStatusCode statusCode, string reasonPhrase,
                                string exceptionType, string serverStackTrace, Exception innerException)
            : base(message, innerException)
        {
            RequestUri = requestUri;
            ResponseContent = responseContent;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            ExceptionType = exceptionType;
            ServerStackTrace = serverStackTrace;
        }

        public string RequestUri { get; }

        public string ResponseContent { get; }

        public HttpStatusCode StatusCode { get; }

        public string ReasonPhrase { get; }

        public string ExceptionType { get; }

        public string ServerStackTrace { get; }
    }
}
