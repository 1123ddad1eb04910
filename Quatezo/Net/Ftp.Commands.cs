/*
 * Implements the command layer of an FTP client session: it serializes operations, tracks the
 * session state machine, and sends control commands and reads their replies. A public operation is
 * expected to call AcquireLock, then use WriteCommand and ReadResponse (or PollResponse) in pairs
 * through helpers such as SetTransferType, SetTransferMode, EnterPassiveMode and
 * SetDataProtection, then call ReleaseLock. WriteCommand moves the state to Sending and then
 * ReceivingReply, and a final reply moves it back to Ready. syncRoot guards the shared flags
 * operationInProgress, abortRequested, sessionState and the activity tick. Connection failures
 * funnel into ForceClose, which closes the sockets, marks the session Disconnected and clears all
 * per-session fields through ResetSession.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Diagnostics;

using Quatezo.IO;
using Quatezo.Diagnostics;

namespace Quatezo.Net
{
    public partial class Ftp : FileSystem, IRemoteFileSystem
    {
        /// <summary>
        /// Encoding used both to turn commands into bytes and to decode decrypted reply lines.
        /// </summary>
        private Encoding commandEncoding = Encoding.Default;
        /// <summary>
        /// Flags field; by default the command timeout is also checked while a transfer is running
        /// (see CheckAbort).
        /// </summary>
        internal global::FtpSessionOptions sessionOptions = global::FtpSessionOptions.CheckCommandTimeoutDuringTransfer;

        /// <summary>
        /// Default constructor; Initialize assigns the instance id and clears all session fields.
        /// </summary>
        public Ftp()
        {
            Initialize();
        }

        /// <summary>
        /// Registers the component with the container only after Initialize succeeds, so a failed
        /// initialization leaves nothing registered.
        /// </summary>
        public Ftp(IContainer container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));
            Initialize();
            container.Add(this);
        }

        /// <summary>
        /// Lock object for the short critical sections around shared session state; it is never
        /// held while waiting for the server.
        /// </summary>
        private readonly object syncRoot = new object();
        private FtpFeatures enabledFeatures = (FtpFeatures)1535;
        private FtpProxy configuredProxy = new FtpProxy();
        /// <summary>
        /// Milliseconds without activity before CheckAbort throws a Timeout FtpException; zero or
        /// less disables the check.
        /// </summary>
        private int commandTimeout = 60 * 1000;
        private bool Quatezo_MQI = true;
        /// <summary>
        /// Milliseconds between keep-alive NOOPs sent by PollResponse while sendNoopDuringTransfer
        /// is set (600,000 ms).
        /// </summary>
        private int noopInterval = 600 * 1000;
        private int uploadChunkSize = 16384;
        internal global::Quatezo_KA Quatezo_OQI = global::Quatezo_KA.Quatezo_BRC;
        /// <summary>
        /// Milliseconds allowed after RequestAbort before CheckAbort gives up with an AbortTimeout
        /// error.
        /// </summary>
        private int abortTimeout = 3000;
        /// <summary>
        /// IPAddress.None means PORT uses the address of the given endpoint; any other value
        /// replaces it, keeping the port.
        /// </summary>
        private IPAddress activeModeAddress = IPAddress.None;
        private byte[] transferBuffer = new byte[DefaultBufferSize];
        private bool Quatezo_TQI = true;
        private global::DebugLevel tlsDebugLevel = global::DebugLevel.Verbose;
        private bool Quatezo_P4I = true;
        /// <summary>
        /// Lets SendAbort pass a break flag to SendAbortCommand; see SendAbort for the further
        /// conditions.
        /// </summary>
        private bool sendBreakOnAbort = true;
        private bool Quatezo_KTI = true;

        private bool Quatezo_NUI = true;
        #region Diagnostics implementation

        /// <summary>
        /// Writes a trace entry with an attached byte range, tagged with this instance's UniqueId
        /// and the category name.
        /// </summary>
        internal void Trace(TraceEventType eventType, global::FtpTraceType category, String message, byte[] data, int offset, int count)
        {
            XTrace.WriteLine(null, this, eventType, UniqueId, message, category.ToString(), data, offset, count);
        }

        /// <summary>
        /// Writes a formatted trace entry; unlike Trace it passes the category before UniqueId,
        /// matching a different XTrace.WriteLine overload.
        /// </summary>
        internal void ReportDebugInformation(TraceEventType eventType, global::FtpTraceType category, String format, params object[] args)
        {
            XTrace.WriteLine(null, this, eventType, category.ToString(), UniqueId, format, args);
        }

        #endregion

        /// <summary>
        /// Setting the level re-attaches the current handler to the live control client and data
        /// stream, so the change applies to open connections and not only to new ones.
        /// </summary>
        internal global::DebugLevel TlsDebugLevel { get { return tlsDebugLevel; } set { lock (this) { tlsDebugLevel = value; if (controlClient != null) controlClient.AttachDebug(value, tlsDebugHandler); if (dataStream != null) dataStream.SetLogCallback(value, tlsDebugHandler); } } }

        /// <summary>
        /// Each add or remove re-attaches the updated delegate chain to the open control and data
        /// connections under the instance lock.
        /// </summary>
        internal event TlsDebugCertificatValidationHandler TlsDebug
        {
            add { lock (this) { tlsDebugHandler += value; if (controlClient != null) controlClient.AttachDebug(tlsDebugLevel, tlsDebugHandler); if (dataStream != null) dataStream.SetLogCallback(tlsDebugLevel, tlsDebugHandler); } }
            remove { lock (this) { tlsDebugHandler -= value; if (controlClient != null) controlClient.AttachDebug(tlsDebugLevel, tlsDebugHandler); if (dataStream != null) dataStream.SetLogCallback(tlsDebugLevel, tlsDebugHandler); } }
        }

        /// <summary>
        /// Copies the delegate to a local first so a concurrent remove between the null check and
        /// the call cannot cause a NullReferenceException.
        /// </summary>
        internal virtual void OnTlsDebug(FtpTraceStreamEventArgs e)
        {
            TlsDebugCertificatValidationHandler h = tlsDebugHandler;
            if (h != null)
                h(this, e);
        }

        /// <summary>
        /// The lock is free only when no other operation has set operationInProgress.
        /// </summary>
        private bool CanAcquireLock()
        {
            return !operationInProgress;
        }


        /// <summary>
        /// Spin-acquires the operation lock: checks under syncRoot, sleeps 1 ms outside it, and
        /// repeats until free. Throws if the object is disposed while waiting. When
        /// skipCommandResponses is set the lock is bypassed entirely.
        /// </summary>
        private void AcquireLock()
        {
            if (skipCommandResponses)
                return;
            while (true)
            {
                bool creationFlag = false;
                try
                {
                    // Monitor.Enter with a ref flag tells finally whether the monitor was really
                    // taken, so Exit is never called on an unowned lock.
                    Monitor.Enter(syncRoot, ref creationFlag);
                    if (sessionState == RemoteFileSystemState.Disposed)
                        throw new ObjectDisposedException(ComponentName, "Ftp object was disposed.");
                    if (CanAcquireLock())
                    {
                        operationInProgress = true;
                        // The break exits the loop after finally releases syncRoot;
                        // operationInProgress now holds the logical lock.
                        break;
                    }
                }
                finally
                {
                    if (creationFlag)
                        Monitor.Exit(syncRoot);
                }
                // Sleeping outside syncRoot lets the thread that holds the operation take syncRoot
                // to release it.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Clears the operation lock and any pending abort request, so the next operation starts
        /// without an abort.
        /// </summary>
        private void ReleaseLock()
        {
            if (skipCommandResponses)
                return;
            var creationFlag = false;
            try
            {
                Monitor.Enter(syncRoot, ref creationFlag);
                // Releasing an unlocked object is an error only while connected. After a
                // disconnect or dispose, ResetSession has already cleared operationInProgress, so
                // a late release is tolerated.
                if (!operationInProgress && (sessionState != RemoteFileSystemState.Disconnected && sessionState != RemoteFileSystemState.Disposed))
                {
                    ReportDebugInformation(TraceEventType.Error, global::FtpTraceType.Info, "Ftp object is not locked.");
                    throw new InvalidOperationException("Ftp object is not locked.");
                }
                operationInProgress = false;
                abortRequested = false;
            }
            finally
            {
                if (creationFlag)
                    Monitor.Exit(syncRoot);
            }
        }


        /// <summary>
        /// Records the transfer state under syncRoot and, when asked, raises Progress with the
        /// endpoints ordered source first. thisIsSource decides whether this object and its path or
        /// the other file system come first. Nothing happens when the state is unchanged.
        /// </summary>
        private void SetTransferState(bool thisIsSource, bool raiseProgress, TransferState state, string path, Stream stream, FileSystem otherFileSystem, string otherPath, long thisSize, long otherSize, long totalSize, Stream otherStream)
        {
            if (currentTransferState != state)
            {
                var creationFlag = false;
                try
                {
                    Monitor.Enter(syncRoot, ref creationFlag);
                    currentTransferState = state;
                }
                finally
                {
                    if (creationFlag)
                        Monitor.Exit(syncRoot);
                }
                if (raiseProgress)
                {
                    FileSystemProgressEventArgs e;
                    if (thisIsSource)
                        e = new FileSystemProgressEventArgs(AsyncStateObject, state, 0, 0, this, path, null, otherFileSystem, otherPath, null, stream, thisSize, otherSize, totalSize, otherStream, false);
                    else
                        e = new FileSystemProgressEventArgs(AsyncStateObject, state, 0, 0, otherFileSystem, otherPath, null, this, path, null, stream, otherSize, thisSize, totalSize, otherStream, false);
                    // OnProgress runs outside syncRoot, so handlers may call back into this object
                    // without deadlocking.
                    OnProgress(e);
                }
            }
        }

        /// <summary>
        /// Enforces the session state machine and raises StateChanged on every real change.
        /// Disposed is terminal. Disconnected can only go to Connecting or Disposed. Connecting is
        /// rejected from any connected state. Sending is allowed only from Ready or Authenticating,
        /// so a second command cannot be written before the previous reply arrives. Setting the
        /// current state again is a no-op.
        /// </summary>
        private void SetState(RemoteFileSystemState newState)
        {
            if (sessionState == newState)
                return;
            RemoteFileSystemState oldState = sessionState;
            switch (oldState)
            {
                case RemoteFileSystemState.Disposed:
                    throw new ObjectDisposedException(ComponentName);
                case RemoteFileSystemState.Disconnected:
                    switch (newState)
                    {
                        case RemoteFileSystemState.Connecting:
                        case RemoteFileSystemState.Disposed:
                            sessionState = newState;
                            OnStateChanged(new RemoteFileSystemStateChangedEventArgs(oldState, newState));
                            return;
                        default:
                            throw new InvalidOperationException("Not connected to the server.");
                    }
            }
            switch (newState)
            {
                case RemoteFileSystemState.Connecting:
                    throw new InvalidOperationException("Already connected to the server.");
                case RemoteFileSystemState.Sending:
                    switch (oldState)
                    {
                        case RemoteFileSystemState.Ready:
                        case RemoteFileSystemState.Authenticating:
                            break;
                        default:
                            throw new InvalidOperationException("Cannot send command to the server because the response for previous one was not received.");
                    }
                    break;
            }
            sessionState = newState;
            OnStateChanged(new RemoteFileSystemStateChangedEventArgs(oldState, newState));
        }

        /// <summary>
        /// Checks the connected flag rather than sessionState; the flag is cleared by ResetSession.
        /// </summary>
        private void EnsureConnected()
        {
            if (!connected)
                throw new InvalidOperationException("Not connected to the server.");
        }

        /// <summary>
        /// Interlocked.Increment gives every instance a distinct UniqueId even when several are
        /// created on different threads.
        /// </summary>
        private void Initialize()
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                throw new NotSupportedException("This version of Ultimate FTP does not support .NET Compact Framework. Please use the CF version instead.");
            else
            {
                UniqueId = Interlocked.Increment(ref lastUniqueId);
                ResetSession();
            }
        }

        /// <summary>
        /// Marks the object Disposed under syncRoot and raises StateChanged once, so a second
        /// Dispose does not raise it again. Then either closes the connections (disposing) or only
        /// clears fields (finalizer path, where other managed objects must not be touched).
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            RemoteFileSystemState oldState;
            bool creationFlag = false;
            try
            {
                Monitor.Enter(syncRoot, ref creationFlag);
                if (sessionState != RemoteFileSystemState.Disposed)
                {
                    oldState = sessionState;
                    sessionState = RemoteFileSystemState.Disposed;
                    OnStateChanged(new RemoteFileSystemStateChangedEventArgs(oldState, RemoteFileSystemState.Disposed));
                }
            }
            finally
            {
                if (creationFlag)
                    Monitor.Exit(syncRoot);
            }
            if (disposing)
                ForceClose(global::ForceCloseReason.ControlConnectionClosed);
            else
                ResetSession();
            base.Dispose(disposing);

        }

        /// <summary>
        /// Closes the control connection and the data stream, and clears the transfer state without
        /// raising Progress. Local copies of the fields are used because another thread may null
        /// them through ResetSession. The Disconnected transition and reset are skipped once
        /// disposed, because SetState throws from Disposed.
        /// </summary>
        private void ForceClose(global::ForceCloseReason reason)
        {
            var session = controlClient;
            if (session != null)
                session.Close();
            var socksSession = dataStream;
            if (null != socksSession)
                socksSession.ForceClose(reason);
            SetTransferState(false, false, TransferState.None, null, null, null, null, -1, 0, 0, null);
            if (sessionState != RemoteFileSystemState.Disposed)
            {
                SetState(RemoteFileSystemState.Disconnected);
                ResetSession();
            }
        }

        /// <summary>
        /// Returns every per-session field to its pre-connect value under syncRoot, so a reconnect
        /// starts with no cached server features, transfer type or mode, protection level, security
        /// transforms or working directory.
        /// </summary>
        private void ResetSession()
        {
            var creationFlag = false;
            try
            {
                Monitor.Enter(syncRoot, ref creationFlag);
                controlClient = null;
                runningTransfer = null;
                operationInProgress = false;
                abortRequested = false;
                lastActivityTick = 0;
                connected = false;
                loggedIn = false;
                connectedHost = null;
                tlsParameters = null;
                utf8Commands = false;
                serverFeatures = FtpFeatures.None;
                fileTransferType = FileTransferType.Binary;
                // -1 marks that no TYPE command has been recorded for this session.
                sentTransferType = -1;
                configuredTransferMode = FtpTransferMode.Stream;
                sentTransferMode = FtpTransferMode.Stream;
                proxySettings = null;
                userSuffix = null;
                passwordSuffix = null;
                lastNoopTick = 0;
                pendingNoopCount = 0;
                detectedServerType = FtpServerType.GenericFtp;
                sslTestTimeout = 0;
                Quatezo_IRI = global::Quatezo_FV.Unknown;
                Quatezo_JRI = global::Quatezo_FV.Unknown;
                Quatezo_ORI = global::Quatezo_FV.Unknown;
                preTransferAllowed = true;
                Quatezo_QOC = null;
                connectedPort = 0;
                loggedInUser = null;
                controlConnectionSecured = false;
                dataProtectionLevel = global::DataProtectionLevel.Unknown;
                Quatezo_P2D = null;
                protectionBufferSizeSupport = global::ProtectionBufferSizeSupport.Unknown;
                Quatezo_ITE = null;
                sessionSecurityMode = SecurityMode.None;
                responseDecryptor = null;
                commandEncryptor = null;
                cachedWorkingDirectory = null;
            }
            finally
            {
                if (creationFlag)
                    Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Once an abort is requested the tick is frozen, so the abort timeout in CheckAbort counts
        /// from the moment of RequestAbort and not from the latest I/O.
        /// </summary>
        internal int UpdateLastActivity()
        {
            if (!abortRequested)
                lastActivityTick = Environment.TickCount;
            return lastActivityTick;
        }

        /// <summary>
        /// Called inside wait loops. Throws when the idle time since lastActivityTick exceeds
        /// commandTimeout, or when an abort is pending for longer than abortTimeout. Example:
        /// RequestAbort at tick 10,000 with abortTimeout 3000; a check at tick 13,001 sees 3001
        /// &gt; 3000 and throws AbortTimeout.
        /// </summary>
        internal void CheckAbort()
        {
            int i;
            bool creationFlag = false;
            try
            {
                Monitor.Enter(syncRoot, ref creationFlag);
                // Plain int subtraction stays correct when Environment.TickCount wraps, as long as
                // the real gap is under about 24.8 days.
                i = Environment.TickCount - lastActivityTick;
                // During a running transfer the command timeout applies only when the
                // CheckCommandTimeoutDuringTransfer option is set, since the control channel is
                // idle while data flows.
                if (runningTransfer == null || ((sessionOptions & global::FtpSessionOptions.CheckCommandTimeoutDuringTransfer) != 0))
                {
                    if (commandTimeout > 0 && i > commandTimeout)
                    {
                        ReportDebugInformation(TraceEventType.Information, global::FtpTraceType.Info, "Timing out.");
                        throw new FtpException("Timeout exceeded.", FtpExceptionStatus.Timeout);
                    }
                }
                if (abortRequested)
                {
                    if (abortTimeout > 0 && i > abortTimeout)
                    {
                        ReportDebugInformation(TraceEventType.Information, global::FtpTraceType.Info, "Timing out because of an abort method.");
                        throw new FileOperationException("Abort timeout exceeded.", FileOperationExceptionStatus.AbortTimeout);
                    }
                }
            }
            finally
            {
                if (creationFlag)
                    Monitor.Exit(syncRoot);
            }
        }

        internal override Exception WrapException(Exception exception) { return HandleException(exception); }

        /// <summary>
        /// Logs the exception (only the message at XTrace levels up to 8, the full ToString above
        /// that) and returns it for the caller to throw. If the object was disposed mid-operation,
        /// it throws a wrapping FtpException instead, unless the exception already is an
        /// ObjectDisposedException.
        /// </summary>
        internal Exception HandleException(Exception exception)
        {
            if (skipCommandResponses)
                return exception;
            if ((int)XTrace.Level <= 8)
                ReportDebugInformation(TraceEventType.Error, global::FtpTraceType.Info, exception.Message);
            else
                ReportDebugInformation(TraceEventType.Error, global::FtpTraceType.Info, exception.ToString());
            if (sessionState == RemoteFileSystemState.Disposed && (exception as ObjectDisposedException) == null)
                throw new FtpException("Ftp object was disposed while an operation was in progress.", exception, FtpExceptionStatus.OperationFailed);
            
            return exception;
        }



        /// <summary>
        /// Only flags the abort; the running operation sees it through CheckAbort. It has an effect
        /// only while an operation holds the lock, and repeated calls do not restart the abort
        /// clock.
        /// </summary>
        internal override void RequestAbort()
        {
            var creationFlag = false;
            try
            {
                Monitor.Enter(syncRoot, ref creationFlag);
                if (operationInProgress && !abortRequested)
                {
                    // Refreshing the tick before setting the flag records the abort moment,
                    // because UpdateLastActivity stops updating once abortRequested is true.
                    UpdateLastActivity();
                    abortRequested = true;
                }
            }
            finally
            {
                if (creationFlag)
                    Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Encrypts only the argument after the first space, leaving the verb readable. The
        /// argument bytes are zero-padded to a whole number of output blocks, transformed in place,
        /// and Base64 encoded with the '=' padding stripped. Example: block size 16 and a 20-byte
        /// argument give a 32-byte buffer. A command with no space or an empty argument is returned
        /// unchanged.
        /// </summary>
        private static string EncryptCommandArgument(string command, Encoding encoding, ICryptoTransform transform)
        {
            int i = command.IndexOf(' ');
            if (i < 0)
                return command;
            string s = command.Substring(i + 1);
            if (s.Length == 0)
                return command;
            int j = transform.OutputBlockSize;
            byte[] buffer = encoding.GetBytes(s);
            if (buffer.Length % j != 0)
            {
                byte[] buffer2 = new byte[j * (buffer.Length / j + 1)];
                buffer.CopyTo(buffer2, 0);
                buffer = buffer2;
            }
            // The transform writes over its own input buffer; this works because the padded length
            // is a whole multiple of the block size.
            transform.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
            return command.Substring(0, i + 1) + Convert.ToBase64String(buffer).TrimEnd('=');
        }

        private void WriteCommand(string command) { WriteCommand(command, null); }

        /// <summary>
        /// Sends one command terminated by CRLF and leaves the session in ReceivingReply, so the
        /// caller must next call ReadResponse or PollResponse. logText, when given, is reported to
        /// OnCommandSent in place of the real command text.
        /// </summary>
        private void WriteCommand(string command, string logText)
        {
            if (sessionState == RemoteFileSystemState.Disposed)
                throw new ObjectDisposedException(ComponentName);
            try
            {
                // SetState throws here if a reply to the previous command is still outstanding.
                SetState(RemoteFileSystemState.Sending);
                UpdateLastActivity();
                string msg;
                if (commandEncryptor != null)
                    msg = EncryptCommandArgument(command, GetCommandEncoding(), commandEncryptor);
                else
                    msg = command;
                byte[] data = GetCommandEncoding().GetBytes(msg + "\r\n");
                controlClient.SendRequest(data);
                if (logText != null)
                    OnCommandSent(logText);
                else
                    OnCommandSent(command);
                SetState(RemoteFileSystemState.ReceivingReply);
            }
            catch (FtpException fex)
            {
                if (fex.Status == FtpExceptionStatus.ConnectionClosed)
                    ForceClose(global::ForceCloseReason.ControlConnectionFailed);
                throw;
            }
            catch (SocketException sex)
            {
                ForceClose(global::ForceCloseReason.ControlConnectionReuse);
                throw new FtpException(sex, FtpExceptionStatus.SendFailure);
            }
        }

        /// <summary>
        /// Decides whether a reply answers an earlier keep-alive NOOP rather than the current
        /// command, and if so consumes one pending NOOP. It matches only while NOOPs are
        /// outstanding: codes 211 to 213, code 200 with one of the listed texts, or 451 "Another
        /// command is currently pending". Matching is by ordinal prefix, so the case must match
        /// exactly.
        /// </summary>
        private bool IsNoopResponse(FtpResponse response)
        {
            if (pendingNoopCount > 0 && sendNoopDuringTransfer &&
                (
                    ((response.Code >= 211 && response.Code <= 213) || (response.Code == 200 && (
                        response.Description.StartsWith("OK", StringComparison.Ordinal)
                        || response.Description.StartsWith("NOOP", StringComparison.Ordinal)
                        || response.Description.StartsWith("Command NOOP succeed", StringComparison.Ordinal)
                        || response.Description.StartsWith("No-operation ", StringComparison.Ordinal)
                        || response.Description.StartsWith("No operation ", StringComparison.Ordinal)
                        || response.Description.StartsWith("Ok. Parameter was ", StringComparison.Ordinal)
                        || response.Description.StartsWith("Command okay", StringComparison.Ordinal)))) ||
                    (response.Code == 451 && response.Description.StartsWith("Another command is currently pending", StringComparison.Ordinal))
                )
            )
            {
                ReportDebugInformation(TraceEventType.Verbose, global::FtpTraceType.Info, "NOOP response detected.");
                pendingNoopCount--;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Non-blocking reply check used while a transfer runs. It may first send a keep-alive NOOP
        /// once noopInterval has passed since the last one. It returns null when no data is
        /// readable or when the reply was a NOOP answer. Only states Ready and ReceivingReply are
        /// valid; any other state throws.
        /// </summary>
        internal FtpResponse PollResponse(bool noWait)
        {
            switch (sessionState)
            {
                case RemoteFileSystemState.Disposed:
                    throw new ObjectDisposedException(ComponentName);
                case RemoteFileSystemState.Ready:
                case RemoteFileSystemState.ReceivingReply:
                    int now, elapsed;
                    if (sendNoopDuringTransfer)
                    {
                        now = Environment.TickCount;
                        elapsed = (now - lastNoopTick);
                        if (elapsed > noopInterval)
                        {
                            OnCommandSent("NOOP");
                            // The NOOP bypasses WriteCommand, so the state machine is not touched;
                            // pendingNoopCount lets IsNoopResponse filter out its reply later.
                            controlClient.SendNoopCommand();
                            lastNoopTick = now;
                            pendingNoopCount++;
                        }
                    }
                    int wait;
                    if (noWait)
                        wait = 0;
                    else
                        wait = 1;
                    // A wait of 0 only checks for readable data; a wait of 1 allows a brief block.
                    if (!controlClient.PollRead(wait))
                        return null;
                    FtpResponse response;
                    try
                    {
                        response = controlClient.ReadControlResponse();
                    }
                    catch (FtpException fex)
                    {
                        if (fex.Status == FtpExceptionStatus.ConnectionClosed)
                            ForceClose(global::ForceCloseReason.ControlConnectionFailed);
                        throw;
                    }
                    catch (SocketException sex)
                    {
                        ForceClose(global::ForceCloseReason.ControlConnectionReuse);
                        throw new FtpException(sex, FtpExceptionStatus.SocketError);
                    }
                    if (response != null && IsNoopResponse(response))
                        response = null;
                    // Groups 2, 4 and 5 are final replies and free the session for the next
                    // command. Group 1 and 3 replies keep the current state.
                    if (response != null)
                    {
                        switch (response.Group)
                        {
                            case 2:
                            case 4:
                            case 5:
                                SetState(RemoteFileSystemState.Ready);
                                break;
                        }
                    }
                    return response;
            }
            throw new InvalidOperationException("No response from the server is expected.");
        }

        /// <summary>
        /// Decrypts a reply line protected by responseDecryptor, in place. Only lines of at least 5
        /// characters with a reply code and a '-' or ' ' separator qualify. The 227 passive-mode
        /// text is left as plain text. The Base64 payload after the code is re-padded with '=' to a
        /// multiple of 4, for example 22 characters gain 2. After decryption the trailing zero
        /// padding is trimmed. Returns false when the line was left unchanged.
        /// </summary>
        internal bool TryDecryptResponseLine(ref string line)
        {
            if (responseDecryptor == null)
                return false;
            if (line.Length < 5)
                return false;
            if (line[3] != '-' && line[3] != ' ')
                return false;
            if (line.IndexOf(" Entering Passive Mode", StringComparison.Ordinal) == 3)
                return false;
            string s = line.Substring(4);
            s = s.PadRight((s.Length + 3) / 4 * 4, '=');
            byte[] buffer = Convert.FromBase64String(s);
            responseDecryptor.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
            s = GetCommandEncoding().GetString(buffer, 0, buffer.Length);
            line = line.Substring(0, 4) + s.TrimEnd('\0');
            return true;
        }

        /// <summary>
        /// Blocks until a reply arrives, calling CheckAbort between empty reads so that timeouts
        /// and aborts apply. A group 3 reply moves the state to Authenticating, other final replies
        /// move it to Ready, and group 1 keeps ReceivingReply. An expectedGroup of 0 accepts any
        /// group; otherwise a different group throws FtpException carrying the reply. With
        /// skipNoop, NOOP answers are discarded and the activity clock is refreshed.
        /// </summary>
        internal FtpResponse ReadResponse(int expectedGroup, bool skipNoop)
        {
            if (sessionState != RemoteFileSystemState.ReceivingReply)
                if (sessionState == RemoteFileSystemState.Disposed)
                    throw new ObjectDisposedException(ComponentName);
                else
                    throw new InvalidOperationException("No response from the server is expected.");
            try
            {
                UpdateLastActivity();
                FtpResponse response;
                while (true)
                {
                    response = controlClient.ReadControlResponse();
                    if (response != null)
                    {
                        if (skipNoop && IsNoopResponse(response))
                        {
                            UpdateLastActivity();
                            continue;
                        }
                        if (response.Group != 1)
                            if (response.Group == 3)
                                SetState(RemoteFileSystemState.Authenticating);
                            else
                                SetState(RemoteFileSystemState.Ready);
                        if (response.Group != expectedGroup && expectedGroup != 0)
                            throw new FtpException(response);
                        else
                            break;
                    }
                    CheckAbort();
                }
                return response;
            }
            catch (FtpException fex)
            {
                if (fex.Status == FtpExceptionStatus.ConnectionClosed)
                    ForceClose(global::ForceCloseReason.ControlConnectionFailed);
                throw;
            }
            catch (SocketException sex)
            {
                ForceClose(global::ForceCloseReason.ControlConnectionReuse);
                throw new FtpException(sex, FtpExceptionStatus.SocketError);
            }
        }

        internal FtpResponse ReadResponse(int expectedGroup)
        {
            return ReadResponse(expectedGroup, false);
        }

        private void SetTransferType(FileTransferType transferType)
        {
            char c;
            switch (transferType)
            {
                case FileTransferType.Binary:
                    c = 'I';
                    break;
                case FileTransferType.ASCII:
                    c = 'A';
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(transferType), transferType, "Argument is out of range of valid values.");
            }
            WriteCommand("TYPE " + c);
            ReadResponse(2);
            sentTransferType = (int)transferType;
        }

        /// <summary>
        /// Falls back to stream mode when mode Z is not both advertised by the server and enabled
        /// locally, and when block mode is requested for any server type other than MsFtp7. MODE is
        /// sent only if the effective mode differs from the last one accepted. A non-2xx reply does
        /// not throw; it only leaves sentTransferMode unchanged.
        /// </summary>
        private void SetTransferMode(FtpTransferMode transferMode)
        {
            switch (transferMode)
            {
                case FtpTransferMode.ZlibCompressed:
                    if ((serverFeatures & enabledFeatures & FtpFeatures.ModeZ) == FtpFeatures.None)
                        transferMode = FtpTransferMode.Stream;
                    break;
                case FtpTransferMode.Block:
                    if (detectedServerType != FtpServerType.MsFtp7)
                        transferMode = FtpTransferMode.Stream;
                    break;
            }
            if (sentTransferMode == transferMode)
                return;
            char c;
            switch (transferMode)
            {
                case FtpTransferMode.Stream:
                    c = 'S';
                    break;
                case FtpTransferMode.ZlibCompressed:
                    c = 'Z';
                    break;
                case FtpTransferMode.Block:
                    c = 'B';
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(transferMode), transferMode, "Argument is out of range of valid values.");
            }
            WriteCommand("MODE " + c);
            var response = ReadResponse(0);
            if (response.Group == 2)
                sentTransferMode = transferMode;
        }

        /// <summary>
        /// Sends the PRET pre-transfer hint when allowed. A 5xx reply disables PRET for the rest of
        /// the session, but the current call still throws, as it does for any non-2xx reply.
        /// </summary>
        private void SendPreTransferCommand(string command)
        {
            if (preTransferAllowed)
            {
                WriteCommand("PRET " + command);
                var response = ReadResponse(0);
                if (response.Group == 2)
                    return;
                if (response.Group == 5)
                    preTransferAllowed = false;
                throw new FtpException(response);
            }
        }

        /// <summary>
        /// Active mode needs an IP endpoint, normally the local end of the control connection,
        /// because PORT carries an address and port.
        /// </summary>
        private void SendPortCommand(EndPoint endPoint)
        {
            var eP = endPoint as IPEndPoint;
            if (eP == null)
                throw new FtpException("Unable to transfer data because the FTP control channel is running over a non-TCP socket.", FtpExceptionStatus.OperationFailed);
            if (activeModeAddress != IPAddress.None)
                eP = new IPEndPoint(activeModeAddress, eP.Port);
            var cmd = global::FtpProtocolHelper.FormatPortCommand(eP);
            WriteCommand(cmd);
            ReadResponse(2);
        }

        private static bool IsPrivateAddress(IPAddress address)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
                return false;
            byte[] bytes = address.GetAddressBytes();
            if (bytes.Length != 4)
                return false;
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes, 0, bytes.Length);
            uint addr = BitConverter.ToUInt32(bytes, 0);
            if ((addr & 0xff000000) == 0x0a000000)
                return true;
            if ((addr & 0xfff00000) == 0xac100000)
                return true;
            if ((addr & 0xffff0000) == 0xc0a80000)
                return true;
            if ((addr & 0xffff0000) == 0xc0a80000)
                return true;
            if ((addr & 0xff000000) == 0x7f000000)
                return true;
            return false;
        }

        /// <summary>
        /// Requests a passive data endpoint, using EPSV when the control connection is not IPv4 and
        /// PASV otherwise. If the server is public but the reply gives a private address, the reply
        /// is assumed to come from a server behind NAT. The control connection's address is then
        /// used with the received port, unless alwaysUseServerAddress forces it or the
        /// KeepPrivatePassiveAddress option disables it. Proxied sessions and non-IPv4 sessions
        /// return the parsed endpoint unchanged.
        /// </summary>
        private EndPoint EnterPassiveMode()
        {
            string method = "PASV";
            var serverEndPoint = controlClient.CoreSocket.RemoteEndPoint as IPEndPoint;
            if (serverEndPoint != null)
            {
                if (serverEndPoint.Address.AddressFamily != AddressFamily.InterNetwork)
                    method = "EPSV";
            }
            WriteCommand(method);
            var response = ReadResponse(2);
            if (detectedServerType == FtpServerType.EdiPubnet && controlClient.PollRead(500000))
            {
                // For this server type a second 2xx reply may follow. The state is set directly,
                // without raising StateChanged, so that ReadResponse accepts that reply.
                sessionState = RemoteFileSystemState.ReceivingReply;
                ReadResponse(2);
            }
            var rEP = global::FtpProtocolHelper.ParsePassiveReply(serverEndPoint, method, response.RawResponse);
            if (serverEndPoint == null || (serverEndPoint.AddressFamily != AddressFamily.InterNetwork) || (proxySettings.ProxyType != FtpProxyType.None))
                return rEP;
            var useServerAddress = alwaysUseServerAddress;
            if (!useServerAddress && (sessionOptions & global::FtpSessionOptions.KeepPrivatePassiveAddress) == 0)
                useServerAddress = !IsPrivateAddress(serverEndPoint.Address) && IsPrivateAddress(rEP.Address);
            if (useServerAddress)
            {
                ReportDebugInformation(TraceEventType.Information, 0, "Using server address {0} instead of received address {1}.", serverEndPoint.Address, rEP.Address);
                return new IPEndPoint(serverEndPoint.Address, rEP.Port);
            }
            return rEP;
        }



        /// <summary>
        /// Sends PBSZ 0 and then PROT P or PROT C only when the requested level differs from the
        /// cached one. With explicit security, error replies to both commands are tolerated. A PBSZ
        /// error is also tolerated once PBSZ is known to be unsupported. The new level is cached
        /// only when no exception was thrown.
        /// </summary>
        private void SetDataProtection(bool protect)
        {
            var level = (global::DataProtectionLevel)(protect ? 1 : 0);
            if (level != dataProtectionLevel)
            {
                WriteCommand("PBSZ 0");
                var response = ReadResponse(0);
                if (protectionBufferSizeSupport != global::ProtectionBufferSizeSupport.NotSupported && sessionSecurityMode != SecurityMode.Explicit && response.Group != 2)
                    throw new FtpException(response);
                if (protect)
                    WriteCommand("PROT P");
                else
                    WriteCommand("PROT C");
                response = ReadResponse(0);
                if (sessionSecurityMode != SecurityMode.Explicit && response.Group != 2)
                    throw new FtpException(response);
                dataProtectionLevel = level;
            }
        }

        /// <summary>
        /// Sends REST before a transfer; APPE is skipped. A negative offset is clamped to 0, and
        /// REST 0 is omitted when 0 was the last offset sent. The 350 reply (group 3) leaves the
        /// session in Authenticating, which still allows the next command.
        /// </summary>
        private void SendRestartOffset(string command, long offset)
        {
            if (command.StartsWith("APPE", StringComparison.Ordinal))
                return;
            if (offset < 0)
                offset = 0;
            if (sentRestartOffset == offset && offset == 0)
                return;
            WriteCommand("REST " + offset);
            ReadResponse(3);
            sentRestartOffset = offset;
        }

        /// <summary>
        /// The break flag passed to SendAbortCommand is true only when sendBreakOnAbort is set, a
        /// proxy is configured, and the server is not FileZilla. ABOR is logged after it is sent,
        /// and the state machine is not changed here.
        /// </summary>
        private void SendAbort()
        {
            bool flag = true;
            if (!sendBreakOnAbort)
                flag = false;
            else if (this.proxySettings.ProxyType == FtpProxyType.None)
                flag = false;
            else if (detectedServerType == FtpServerType.FileZilla)
                flag = false;
            controlClient.SendAbortCommand(flag);
            OnCommandSent("ABOR");
        }

    }
}
