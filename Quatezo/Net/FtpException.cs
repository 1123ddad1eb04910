using System;

namespace Quatezo.Net
{
    /// <summary>
    /// Represents a FTP error.
    /// </summary>
    [Serializable]
    public class FtpException : Exception
    {
        private readonly FtpExceptionStatus _status;
        private readonly FtpResponse _response;
        private long _transferred;

        /// <summary>
        /// Gets a FTP error status code.
        /// </summary>
        public FtpExceptionStatus Status
        {
            get
            {
                return _status;
            }
        }

        /// <summary>
        /// Gets a FTP response received while the error occured. It is <b>null</b> if no response was received.
        /// </summary>
        public FtpResponse Response
        {
            get
            {
                return _response;
            }
        }

        /// <summary>
        /// Gets number of bytes of the file transfered avleady.
        /// </summary>
        public long Transferred
        {
            get
            {
                return _transferred;
            }
            internal set
            {
                _transferred = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FtpException"/> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        public FtpException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // The three keys read here must match the names written in GetObjectData; renaming one
            // on either side breaks deserialization of exceptions stored or sent earlier.
            _status = (FtpExceptionStatus)info.GetValue("status", typeof(FtpExceptionStatus));
            _response = (FtpResponse)info.GetValue("response", typeof(FtpResponse));
            _transferred = info.GetInt64("transferred");
        }

        /// <summary>
        /// When overridden in a derived class, sets the
        /// <see cref="System.Runtime.Serialization.SerializationInfo"/> with
        /// information about the exception.</summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        [System.Security.SecurityCritical]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            // The base call must come first so the message, inner exception and stack trace are
            // saved along with the FTP-specific fields below.
            base.GetObjectData(info, context);
            info.AddValue("status", _status);
            info.AddValue("response", _response);
            info.AddValue("transferred", _transferred);
        }

        /// <summary>
        /// Creates a new instance og the <see cref="FtpException"/> class.
        /// </summary>
        public FtpException()
            : this("Unclassifiable FTP error.", null, FtpExceptionStatus.UnknownError)
        {
        }

        /// <summary>
        /// Creates a new instance og the <see cref="FtpException"/> class.
        /// </summary>
        /// <param name="message">Error message.</param>
        public FtpException(string message)
            : this(message, null, FtpExceptionStatus.UnknownError)
        {
        }

        /// <summary>
        /// Creates a new instance og the <see cref="FtpException"/> class.
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="status">A FTP error status code.</param>
        public FtpException(string message, FtpExceptionStatus status)
            : this(message, null, status)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FtpException"/> class with a specified error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="status">A FTP error status code.</param>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the
        /// <paramref name="innerException"/> parameter is not a <b>null</b> reference, the current
        /// exception is raised in a catch block that handles the inner exception.</param>
        public FtpException(string message, Exception innerException, FtpExceptionStatus status)
            : base(message, innerException)
        {
            // ProtocolError is reserved for exceptions built from an FtpResponse, so a caller
            // cannot claim a protocol error without supplying the response; it is downgraded to
            // UnknownError instead.
            if (status == FtpExceptionStatus.ProtocolError)
            {
                _status = FtpExceptionStatus.UnknownError;
            }
            else
            {
                _status = status;
            }
        }

        /// <summary>
        /// Wraps another FtpException under a new message while copying its status, response and
        /// transferred byte count, so those values survive rewrapping.
        /// </summary>
        internal FtpException(FtpException innerException, string message) : base(message, innerException)
        {
            _status = innerException._status;
            _response = innerException._response;
            _transferred = innerException._transferred;
        }

        internal FtpException(FtpException innerException)
            : this(innerException, innerException.Message)
        {
        }

        /// <summary>
        /// Same as the three-argument constructor, but also records how many bytes were transferred
        /// before the failure, so a partial transfer can be resumed or reported.
        /// </summary>
        internal FtpException(string message, FtpException innerException, FtpExceptionStatus status, long transferred) :
            this(message, innerException, status)
        {
            _transferred = transferred;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FtpException"/> class with a specified error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the
        /// <paramref name="innerException"/> parameter is not a <b>null</b> reference, the current
        /// exception is raised in a catch block that handles the inner exception.</param>
        public FtpException(string message, Exception innerException)
            : this(message, innerException, FtpExceptionStatus.UnknownError)
        {
        }

        /// <summary>
        /// The message comes from ProxySocketException so socket failures read the same whether or
        /// not a proxy was involved.
        /// </summary>
        internal FtpException(System.Net.Sockets.SocketException innerException, FtpExceptionStatus status)
            : this(ProxySocketException.GetSocketExceptionMessage(innerException), innerException, status)
        {
        }

        /// <summary>
        /// The message is built from the description with trailing spaces and dots removed, then
        /// the code is appended; for a description "File unavailable." and code 550 this gives
        /// "File unavailable (550).".
        /// </summary>
        public FtpException(FtpResponse response)
            : base(response.Description.Trim(new char[] { ' ', '.' }) + " (" + response.Code + ").")
        {
            // The base call already dereferences response, so a null response throws before this
            // check runs; the UnknownError branch is never reached in practice.
            if (response != null)
            {
                _response = response;
                _status = FtpExceptionStatus.ProtocolError;
            }
            else
            {
                _status = FtpExceptionStatus.UnknownError;
            }
        }

        /// <summary>
        /// Like the public FtpResponse constructor, but keeps the exception that caused the
        /// failure; a null response also fails in the base call here.
        /// </summary>
        internal FtpException(FtpResponse response, Exception innerException)
            : base(response.Description.Trim(new char[] { ' ', '.' }) + " (" + response.Code + ").", innerException)
        {
            if (response != null)
            {
                _response = response;
                _status = FtpExceptionStatus.ProtocolError;
            }
            else
            {
                _status = FtpExceptionStatus.UnknownError;
            }
        }

        /// <summary>
        /// Maps the FTP status to the nearest WebExceptionStatus so callers using the standard
        /// WebRequest model see familiar status values.
        /// </summary>
        internal System.Net.WebException GetWebException() { return ToWebException(); }

        internal System.Net.WebException ToWebException()
        {
            System.Net.WebExceptionStatus status;
            switch (_status)
            {
                case FtpExceptionStatus.ConnectionFailed:
                    status = System.Net.WebExceptionStatus.ConnectFailure;
                    break;

                case FtpExceptionStatus.ConnectionClosed:
                    status = System.Net.WebExceptionStatus.ConnectionClosed;
                    break;

                case FtpExceptionStatus.UnknownHost:
                    status = System.Net.WebExceptionStatus.NameResolutionFailure;
                    break;

                case FtpExceptionStatus.NotFinished:
                    status = System.Net.WebExceptionStatus.Pending;
                    break;

                case FtpExceptionStatus.ProtocolError:
                    status = System.Net.WebExceptionStatus.ProtocolError;
                    break;

                case FtpExceptionStatus.UnknownProxyHost:
                    status = System.Net.WebExceptionStatus.ProxyNameResolutionFailure;
                    break;

                case FtpExceptionStatus.ReceiveFailure:
                    status = System.Net.WebExceptionStatus.ReceiveFailure;
                    break;

                case FtpExceptionStatus.SendFailure:
                    status = System.Net.WebExceptionStatus.SendFailure;
                    break;

                case FtpExceptionStatus.InvalidResponse:
                    status = System.Net.WebExceptionStatus.ServerProtocolViolation;
                    break;

                case FtpExceptionStatus.Timeout:
                    status = System.Net.WebExceptionStatus.Timeout;
                    break;

                // Any status with no counterpart, including UnknownError and AsyncCallError, is
                // reported as a cancelled request.
                default:
                    status = System.Net.WebExceptionStatus.RequestCanceled;
                    break;
            }

            // For failures in async calls the real cause is the inner exception, so that one is
            // attached directly rather than this wrapper.
            if (_status == FtpExceptionStatus.AsyncCallError)
            {
                return new System.Net.WebException(Message, InnerException, status, null);
            }
            else
            {
                return new System.Net.WebException(Message, this, status, null);
            }
        }
    }

    /// <summary>
    /// Carries no message or data; only its type matters where it is thrown and caught.
    /// </summary>
    internal class FtpSignalException : Exception
    {
        public FtpSignalException()
        {
        }
    }

    /// <summary>
    /// Keeps the inner exception's message so the wrapper reads the same as the original when
    /// shown.
    /// </summary>
    internal class FtpWrappedException : Exception
    {
        public FtpWrappedException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
