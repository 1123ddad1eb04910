/*
 * Adapts the Ftp client to the WebRequest API, so that a URI becomes one download (GET or RETR) or
 * one upload (PUT or STOR) over a new Ftp session. GetResponse and GetRequestStream create that
 * session and forward its events as this request's events. PrepareFtp then connects, logs in and
 * switches to binary before the URI path is opened as a stream. The stream is returned inside
 * FtpContentStream, which disconnects the session when it is closed. The ftp and asyncResult
 * fields, changed under a lock on this object, mark a pending operation. The Begin and End pair
 * hands the work to FtpWebRequestAsyncResult and clears both fields in End.
 */
using System;
using System.Net;
using System.Net.Security;
using System.IO;
using Quatezo.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Event = Quatezo.Net.FtpWebRequestAsyncResult.Event;
using System.Security.Authentication;
namespace Quatezo.Net {
    public class FtpWebRequest : WebRequest {
        #region WebRequestCreator
        /// <summary>
        /// Factory exposed through Creator so this type can be registered for a URI prefix; each
        /// call builds a new request for its URI.
        /// </summary>
        private class WebRequestCreator : IWebRequestCreate {
            public WebRequest Create(Uri uri) {
                return new FtpWebRequest(uri);
            }
        }
        private static readonly IWebRequestCreate creator = new WebRequestCreator();
        #endregion
        /// <summary>
        /// Only two verbs are kept, Get for downloads and Post for uploads; Method maps the
        /// accepted names onto them.
        /// </summary>
        private enum HttpVerb {
            Get, Post
        }
        private string contentType;
        private NetworkCredential credentials;
        private WebHeaderCollection headers;
        private HttpVerb httpRequest;
        private readonly Uri uri;
        private int timeout;
        /// <summary>
        /// Session of the current operation; while it is non-null, the start methods throw "Another
        /// operation is pending."
        /// </summary>
        private Ftp ftp;
        /// <summary>
        /// Non-null from a Begin call until its End call; while set, EnsureModifiable blocks the
        /// property setters.
        /// </summary>
        private FtpWebRequestAsyncResult asyncResult;
        /// <summary>
        /// Starts as an FtpProxy; PrepareFtp applies the proxy only when it is an FtpProxy.
        /// </summary>
        private IWebProxy webProxy = new FtpProxy();
        private SecurityMode _security;
        private TlsSettings tlsSettings = new TlsSettings();
        /// <summary>
        /// The timeout starts at 60000, one minute in the milliseconds that WebRequest uses, and
        /// the verb starts at Get, so a new request is a download.
        /// </summary>
        internal FtpWebRequest(Uri uri) {
            if (uri == null)
                throw new ArgumentNullException("uri");
            contentType = null;
            credentials = null;
            headers = new WebHeaderCollection();
            httpRequest = HttpVerb.Get;
            this.uri = uri;
            this.timeout = 60000;
        }
        public static IWebRequestCreate Creator {
            get { return creator; }
        }
        public override long ContentLength {
            // Both accessors throw NotSupportedException, so no length can be read or set.
            get { throw new NotSupportedException(String.Format("FtpWebRequest does not support {0}.", "ContentLength")); }
            set { throw new NotSupportedException(String.Format("FtpWebRequest does not support {0}.", "ContentLength")); }
        }
        public override string ContentType {
            get { return contentType; }
            set { contentType = value; }
        }
        public override ICredentials Credentials {
            get { return credentials; }
            // Only null or a NetworkCredential is accepted; the type check runs before
            // EnsureModifiable, so a wrong type throws NotSupportedException even while a call is
            // pending. Null later means an anonymous login in PrepareFtp.
            set {
                lock (this) {
                    if (value != null && !(value is NetworkCredential))
                        throw new NotSupportedException("Unsupported credential type.");
                    EnsureModifiable();
                    credentials = (NetworkCredential)value;
                }
            }
        }
        public override IWebProxy Proxy {
            get { return webProxy; }
            set {
                // Null is rejected; unlike the other setters, this one is not blocked while an
                // operation is pending.
                if (value == null)
                    throw new ArgumentNullException("value");
                webProxy = value;
            }
        }
        public override WebHeaderCollection Headers {
            get { return headers; }
            set {
                if (value == null)
                    throw new ArgumentNullException("value");
                lock (this) {
                    EnsureModifiable();
                    headers = value;
                }
            }
        }
        public override string Method {
            // Reports only GET or POST, even when set as RETR, PUT or STOR.
            get { return httpRequest.ToString().ToUpper(); }
            set {
                if (value == null)
                    throw new ArgumentNullException("value");
                lock (this) {
                    EnsureModifiable();
                    // Matching ignores case, so "retr" selects Get and "stor" selects Post; any
                    // other verb, such as DELETE, throws ArgumentException.
                    switch (value.ToUpper()) {
                        case "GET":
                        case "RETR":
                            httpRequest = HttpVerb.Get;
                            break;
                        case "PUT":
                        case "STOR":
                            httpRequest = HttpVerb.Post;
                            break;
                        default:
                            throw new ArgumentException(String.Format("Unsupported verb-type."));
                    }
                }
            }
        }
        public override bool PreAuthenticate {
            // Always false; the setter discards its value.
            get { return false; }
            set {
            }
        }
        public override Uri RequestUri {
            get { return uri; }
        }
        public override int Timeout {
            get { return timeout; }
            set {
                // Values below -1 throw; -1 and 0 are stored as -1, and 1 to 999 are raised to
                // 1000, so 250 is stored as 1000 while 5000 is kept.
                if (value < -1)
                    throw new System.ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
                if (value < 1)
                    value = -1;
                else if (value < 1000)
                    value = 1000;
                timeout = value;
            }
        }
        internal TlsSettings TlsSettings {
            get { return tlsSettings; }
            set {
                // Null is replaced with new default settings, so Connect never receives null
                // TlsSettings.
                if (value == null)
                    value = new TlsSettings();
                tlsSettings = value;
            }
        }
        /// <summary>
        /// Throws while an asynchronous call is outstanding; the setters call it inside their own
        /// lock.
        /// </summary>
        private void EnsureModifiable() {
            lock (this) {
                if (asyncResult != null)
                    throw new InvalidOperationException("Cannot set the property while operation is pending.");
            }
        }

        /// <summary>
        /// Acts only when both an asynchronous result and a session exist. The session is detached
        /// under the lock and cancelled outside it, so a second Abort finds nothing to cancel.
        /// </summary>
        public override void Abort() {
            Ftp ref_ftp;
            lock (this) {
                if (asyncResult == null || ftp == null)
                    return;
                ref_ftp = ftp;
                ftp = null;
            }
            ref_ftp.Cancel();
        }
        public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state) {
            lock (this) {
                // Checking both fields means an operation in flight of either kind blocks a new
                // one; only the Post verb may upload.
                if (asyncResult != null || ftp != null)
                    throw new InvalidOperationException("Another operation is pending.");
                if (httpRequest != HttpVerb.Post)
                    throw new ProtocolViolationException("Cannot send data with this verb-type.");
            }
            // The work runs inside FtpWebRequestAsyncResult; the returned object must later be
            // passed to EndGetRequestStream.
            asyncResult = new FtpWebRequestAsyncResult(this, Event.BeginGetRequestStream, callback, state, new object[0]);
            asyncResult.Execute();
            return asyncResult;
        }
        public override Stream EndGetRequestStream(IAsyncResult asyncResult) {
            var res = asyncResult as FtpWebRequestAsyncResult;
            // Accepts only the object returned by this request's own pending Begin call.
            if (res == null || res != this.asyncResult)
                throw new ArgumentException(String.Format("The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.", "GetRequestStream"));
            // End yields either the stream or the exception the operation raised; both fields are
            // cleared next so the request can be started again.
            var result = res.End(this, Event.BeginGetRequestStream);
            lock (this) {
                this.asyncResult = null;
                ftp = null;
            }
            // An FtpException becomes its own WebException; any other error is wrapped with status
            // RequestCanceled.
            if (result is Exception) {
                if (result is FtpException) {
                    throw ((FtpException)result).GetWebException();
                }
                throw new WebException("Asynchronous call exception.", (Exception)result, WebExceptionStatus.RequestCanceled, null);
            }
            return (FtpContentStream)result;
        }
        public override Stream GetRequestStream() {
            lock (this) {
                // Unlike BeginGetRequestStream, only the session field is checked here.
                if (ftp != null)
                    throw new InvalidOperationException("Another operation is pending.");
                if (httpRequest != HttpVerb.Post)
                    throw new ProtocolViolationException("Cannot send data with this verb-type.");
                // Each call makes a new session; its events are raised again with this request as
                // the sender.
                ftp = new Ftp();
                ftp.CommandResponse += OnCommandResponse;
                ftp.Progress += OnProgress;
                ftp.StateChanged += OnStateChanged;
            }
            Stream stream = null;
            try {
                PrepareFtp();
                stream = ftp.GetUploadStream(uri.PathAndQuery);
                return new FtpContentStream(stream, ftp);
            } catch (FtpException ex) {
                throw ex.GetWebException();
            } catch (Exception ex) {
                throw new WebException(ex.Message, ex, WebExceptionStatus.ConnectFailure, null);
            } finally {
                // A null stream means setup failed, so the session is disposed and cleared and the
                // request can be retried. On success the session stays in ftp, so a later start
                // call on this request throws as pending.
                if (stream == null) {
                    lock (this) {
                        if (ftp != null) {
                            ftp.Dispose();
                            ftp = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Any pending operation blocks a new one; the verb is not checked here.
        /// </summary>
        public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state) {
            lock (this) {
                if (asyncResult != null || ftp != null)
                    throw new InvalidOperationException("Another operation is pending.");
            }
            asyncResult = new FtpWebRequestAsyncResult(this, Event.BeginGetResponse, callback, state, new object[0]);
            asyncResult.Execute();
            return asyncResult;
        }
        public override WebResponse EndGetResponse(IAsyncResult asyncResult) {
            var res = asyncResult as FtpWebRequestAsyncResult;
            // Same identity check as in EndGetRequestStream.
            if (res == null || res != this.asyncResult)
                throw new ArgumentException(String.Format("The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.", "GetRequestStream"));
            // The result is either a response or an exception, and exceptions are mapped as in
            // EndGetRequestStream.
            var result = res.End(this, Event.BeginGetResponse);
            lock (this) {
                this.asyncResult = null;
                ftp = null;
            }
            if (result is Exception) {
                if (result is FtpException) {
                    throw ((FtpException)result).GetWebException();
                }
                throw new WebException("Asynchronous call exception.", (Exception)result, WebExceptionStatus.RequestCanceled, null);
            }
            return (FtpWebResponse)result;
        }

        public override WebResponse GetResponse() {
            lock (this) {
                // A POST request returns at once with an empty read-only stream, without creating
                // a session.
                if (httpRequest == HttpVerb.Post)
                    return new FtpWebResponse(new MemoryStream(new byte[0], false), uri);
                if (ftp != null)
                    throw new InvalidOperationException("Another operation is pending.");
                if (httpRequest != HttpVerb.Get)
                    throw new ProtocolViolationException("Cannot send data with this verb-type.");
                ftp = new Ftp();
                ftp.CommandResponse += OnCommandResponse;
                ftp.Progress += OnProgress;
                ftp.StateChanged += OnStateChanged;
                // Unlike GetRequestStream, this path also forwards TLS debug traces and copies the
                // Mode field to the session before connecting.
                ftp.TlsDebug += new TlsDebugCertificatValidationHandler(HandleTlsDebug);
                ftp.Mode = mode;
            }
            Stream stream = null;
            try {
                PrepareFtp();
                // The same path mapping as for uploads; the file's data is read through the
                // returned response stream.
                stream = ftp.GetDownloadStream(uri.PathAndQuery);
                return new FtpWebResponse(new FtpContentStream(stream, ftp), uri);
            } catch (FtpException ex) {
                throw ex.GetWebException();
            } catch (Exception ex) {
                throw new WebException(ex.Message, ex, WebExceptionStatus.ConnectFailure, null);
            } finally {
                // Same cleanup as in GetRequestStream: the session is dropped only when no stream
                // was obtained.
                if (stream == null) {
                    lock (this) {
                        if (ftp != null) {
                            ftp.Dispose();
                            ftp = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires ftp to be set. Timeout and proxy are applied before Connect, login comes after
        /// it, and the binary type is set last, so each step runs on a connected and then
        /// authenticated session.
        /// </summary>
        private void PrepareFtp() {
            if (asyncResult == null) //Asynchronous requests cannot use the timeout period;
                ftp.Timeout = Timeout; //they rely on the system's default timeout period.
            // Any other IWebProxy leaves the session's proxy setting unchanged.
            if (webProxy is FtpProxy)
                ftp.Proxy = (FtpProxy)webProxy;
            // When the URI has no port, Uri.Port gives the scheme default, which is 21 for ftp.
            ftp.Connect(uri.Host, uri.Port, tlsSettings, _security);
            string username, password;
            // Without credentials, the login uses the user name anonymous and the password guest.
            if (credentials == null) {
                username = "anonymous";
                password = "guest";
            } else {
                username = credentials.UserName;
                password = credentials.Password;
            }
            ftp.Authenticate(username, password);
            // The binary type transfers file bytes unchanged, with no line-ending conversion.
            ftp.TransferType = FileTransferType.Binary;
        }

        /// <summary>
        /// Passed to Connect together with the TLS settings; changes are not blocked while a call
        /// is pending.
        /// </summary>
        public SecurityMode Security {
            get { return _security; }
            set { _security = value; }
        }

        /// <summary>
        /// Copied to the session only by GetResponse.
        /// </summary>
        private FtpMode mode = FtpMode.Default;
        private FtpMode Mode {
            get { return mode; }
            set { mode = value; }
        }

        private event TlsDebugCertificatValidationHandler TlsDebug;
        /// <summary>
        /// Forwards TLS debug traces with this request as the sender when the event has
        /// subscribers.
        /// </summary>
        private void HandleTlsDebug(object sender, FtpTraceStreamEventArgs e) {
            if (TlsDebug != null)
                TlsDebug(this, e);
        }
        #region Events
        public event CommandResponseEventHandler CommandResponse;
        /// <summary>
        /// Raises the session's command responses again with this request as the sender, so
        /// subscribers never see the Ftp object.
        /// </summary>
        protected virtual void OnCommandResponse(object sender, CommandResponseEventArgs e) {
            if (CommandResponse != null)
                CommandResponse(this, e);
        }
        public event RemoteFileSystemStateChangedEventHandler StateChanged;
        /// <summary>
        /// Forwards session state changes with this request as the sender.
        /// </summary>
        protected virtual void OnStateChanged(object sender, RemoteFileSystemStateChangedEventArgs e) {
            if (StateChanged != null)
                StateChanged(this, e);
        }
        public event FileSystemProgressEventHandler Progress;

        /// <summary>
        /// Forwards transfer progress with this request as the sender.
        /// </summary>
        protected virtual void OnProgress(object sender, FileSystemProgressEventArgs e) {
            if (Progress != null)
                Progress(this, e);
        }
        #endregion
    }
}
