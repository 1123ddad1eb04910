/// <summary>
/// Holds the user-facing exception texts of the FTP classes as compile-time string constants, so
/// callers refer to a name instead of repeating the text. A few entries carry a {0} placeholder and
/// must be formatted before use.
/// </summary>
internal class FtpMessages
{
    public const string ExistenceCheckNotSupported = "This FTP file system does not support necessary commands to determine whether this FTP item exists or not.";
	public const string CompactFrameworkNotSupported = "This version of Ultimate FTP does not support .NET Compact Framework. Please use the CF version instead.";
    public const string CommandEmpty = "Command cannot be empty.";
    public const string UnsupportedCredentialType = "Unsupported credential type.";
    /// <summary>
    /// Used by the download stream's Read and the upload stream's Write when offset plus count runs
    /// past the end of the buffer; Write also names the offset parameter.
    /// </summary>
    public const string InvalidOffset = "Invalid offset.";
    public const string SshServerNotSupported = "You are trying to connect to an SSH server that is not supported by UltimateFtp. Please use UltimateSftp or UltimateSsh instead. It is available at http://www.vendor-site.example/sftp/ and http://www.vendor-site.example/ssh/";
    public const string NoWelcomeMessage = "No welcome message received within the allowed time. It is possible that you have tried to connect to the server with wrong security settings, be sure that the server is an ordinary FTP or explicitly secured FTP/SSL server and your security settings are correct.";
    public const string ImplicitModeOnOrdinaryServer = "You are trying to connect to an ordinary FTP or explicitly secured FTP/SSL server using the Implicit FTP/SSL mode. Please use Explicit security mode instead.";
    public const string InvalidHostname = "Hostname is invalid.";
    public const string PortOutOfRange = "Port is out of range of valid values.";
    public const string NullProxy = "Cannot set null proxy.";
    public const string UnknownListingType = "Unknown listing type.";
    public const string TwoServerPorts = "Two different server ports specified.";
    public const string ResponseTooLong = "FTP response is too long.";
    /// <summary>
    /// Has one {0} placeholder, so it must go through string.Format or an equivalent with one
    /// argument; shown raw, the braces appear in the message.
    /// </summary>
    public const string InvalidResponse = "Invalid FTP response ({0}).";
    public const string InvalidCode = "Invalid FTP code.";

    public const string DisposedDuringOperation = "Ftp object was disposed while an operation was in progress.";
    public const string ObjectDisposed = "Ftp object was disposed.";
    public const string AbortTimeout = "Abort timeout exceeded.";
    public const string ActiveModeTimeout = "Timeout exceeded while waiting for server response. The server was probably unable to establish the active mode data connection.";
    public const string NonTcpControlChannel = "Unable to transfer data because the FTP control channel is running over a non-TCP socket.";
    public const string InvalidLocalPath = "Local path is not a file path or you do not have permission to access it.";
    /// <summary>
    /// Thrown by the upload stream when the control connection delivers a group-2 reply while data
    /// is still being written; any other early reply is thrown as an FtpException built from the
    /// reply itself.
    /// </summary>
    public const string PrematureSuccessResponse = "Premature success response was received from the server even though the upload is still in progress.";
    public const string NotConnected = "Not connected to the server.";
    public const string AlreadyConnected = "Already connected to the server.";
    /// <summary>
    /// Its {0} completes the sentence about the Ftp object's state, so it needs one formatting
    /// argument.
    /// </summary>
    public const string CannotFlush = "Cannot flush control connection because the Ftp object is {0}.";
    public const string PreviousResponsePending = "Cannot send command to the server because the response for previous one was not received.";
    public const string NoResponseExpected = "No response from the server is expected.";
    public const string OperationPending = "Another operation is pending.";
    public const string NotLocked = "Ftp object is not locked.";
    /// <summary>
    /// Its {0} takes the command whose response could not be parsed.
    /// </summary>
    public const string UnableToParseResponse = "Unable to parse server response to {0} command.";
    public const string UnclassifiableError = "Unclassifiable FTP error.";
    public const string ServerClosedConnection = "The server has closed the connection.";
    /// <summary>
    /// These three back capability checks; the download stream overrides only CanRead and the
    /// upload stream only CanWrite.
    /// </summary>
    public const string SeekNotSupported = "This stream does not support seek operations.";
    public const string ReadNotSupported = "This stream does not support reading.";
    public const string WriteNotSupported = "This stream does not support writing.";
    /// <summary>
    /// Its {0} takes the feature that is refused.
    /// </summary>
    public const string WebRequestNotSupported = "FtpWebRequest does not support {0}.";
    public const string UnsupportedVerbType = "Unsupported verb-type.";
    public const string CannotSendDataWithVerb = "Cannot send data with this verb-type.";
    public const string CannotSetPropertyWhilePending = "Cannot set the property while operation is pending.";
    public const string NotLoggedOn = "Not logged on.";
    /// <summary>
    /// Used by the download stream both for a block header whose descriptor is neither 0 nor 64 and
    /// for a data connection that ends before the 3-byte header is complete.
    /// </summary>
    public const string UnsupportedBlockDescriptor = "Unsupported block descriptor.";
    public const string TlsThroughProxy = "TLS/SSL through FTP proxy is not possible.";
    public const string TlsNotInUse = "TLS/SSL is not currently in use.";
    public const string ReinitializeNotSupported = "Reinitialize is not supported by this server at this time.";
    /// <summary>
    /// The upload stream raises this condition with a literal of the same text rather than this
    /// constant, so editing it here does not change that message.
    /// </summary>
    public const string IncomingDataDuringUpload = "Incoming data detected during upload.";
    public const string SecureServerToServerNotSupported = "One or both servers do not support secure server-to-server transfers.";
    public const string SeekBeforeBeginning = "Cannot seek before the beginning of the file.";
    public const string NoTumbleweedServer = "No Tumbleweed server detected.";
    public const string TumbleweedBug = "Tumbleweed bug detected, cannot continue.";
}
