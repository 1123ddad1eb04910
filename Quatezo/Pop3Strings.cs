/*
 * Holds the POP3 client's error and status texts as constants. Several contain {0} placeholders
 * that callers fill through string.Format. Apart from the DIGEST-MD5 and Compact Framework texts,
 * all members sit in the Error region, grouped by comments into lock, transfer item, socket,
 * authentication, progress and other messages.
 */
using System;
using Quatezo.Net.Mail;

#region Class Pop3Strings

/// <summary>
/// Error and status messages used by the POP3 client.
/// </summary>
internal static class Pop3Strings
{
    #region Error

    /// <summary>
    /// Takes one argument, which goes inside the quotes after "unique ID".
    /// </summary>
    public const string DuplicateUniqueId = 
        "Pop3MessageCollection already contains message with unique ID '{0}'.";

    /// <summary>
    /// Takes one argument, the sequence number, inside the quotes.
    /// </summary>
    public const string DuplicateSequenceNumber =
        "Pop3MessageCollection already contains message with sequence number '{0}'.";

    public const string MessageNotInCollection =
        "Pop3MessageCollection does not contain the message.";

    public const string SequenceNumberOutOfRange =
        "Specified sequence number is out of range. Must be greater than 0 and " +
        "less than Int32.MaxValue.";

    public const string NoFieldsSpecified = "No fields specified.";

    /// <summary>
    /// This one and the next describe a value repeated within one message list. DuplicateUniqueId
    /// and DuplicateSequenceNumber describe a message that is already in the collection.
    /// </summary>
    public const string DuplicateSequenceNumberInList = "POP3 message list contains more than one message with an identical sequence number '{0}'.";

    public const string DuplicateUniqueIdInList = "POP3 message list contains more than one message with an identical unique ID '{0}'.";

    /// <summary>
    /// This is the same text as the literal thrown by the line reader in Pop3Connection, which does not
    /// use this constant. Change both together.
    /// </summary>
    public const string ResponseTooLong = "POP3 response is too long.";

    public const string InvalidResponse = "Invalid POP3 response.";

    public const string DisposedDuringOperation = "Pop3Client object was disposed while an operation was in progress.";

    public const string ObjectDisposed = "Pop3Client object was disposed.";

    public const string AbortTimeoutExceeded = "Abort timeout exceeded.";

    public const string TimeoutExceeded = "Timeout exceeded.";

    public const string OperationAborted = "The operation was aborted.";
    
    /// <summary>
    /// TransferItemInvalidTransferType below has the same text. Both constants exist, so both must be updated if the
    /// wording changes.
    /// </summary>
    public const string InvalidTransferType = "Invalid transfer type.";
    
    public const string InvalidItemType = "Invalid item type.";

    public const string InvalidProxyType = "Invalid proxy type.";

    public const string NotConnected = "Not connected to the server.";

    public const string AlreadyConnected = "Already connected to the server.";

    /// <summary>
    /// {0} completes "object is ...", so it takes a word for the client's current state.
    /// </summary>
    public const string CannotFlush = "Cannot flush control connection because the Pop3Client " +
                                  "object is {0}.";

    public const string PreviousResponseNotReceived = "Cannot send command to the server because the response for " +
                                  "previous one was not received.";

    public const string InvalidLocalPath = "Local path is not a file path or you do not have " +
                                  "permission to access it.";

    public const string MessageNumberMismatch = "Message number mismatch.";

    public const string OperationPending = "Another operation is pending.";

    // Lock
    public const string NotLocked = "Pop3Client object is not locked.";
    // Lock

    // TransferItem
    public const string TransferItemInvalidTransferType = "Invalid transfer type.";
    // TransferItem

    // Socket
    public const string ParseError = "Unable to parse server response.";

    public const string UnclassifiableError = "Unclassifiable POP3 error.";
    
    /// <summary>
    /// This matches the literal text thrown by Pop3Connection when a receive returns zero bytes.
    /// </summary>
    public const string ConnectionClosed = "The server has closed the connection.";
    
    public const string ReceiveError = "Error while receiving response from the server.";

    public const string SendError = "Error while sending request to the server.";

    public const string TransferError = "Error while transferring data.";

    // Authentication
    public const string NotLoggedIn = "The operation cannot be performed before a successful login.";

    /// <summary>
    /// Takes one argument, the method name. Everything after it in the text is fixed.
    /// </summary>
    public const string AuthenticationMethodNotSupported = "Authentication method '{0}' is not supported by the server. " +
                                  "Consider using 'Auto' or use another method from the list returned by " +
                                  "SupportedAuthenticationMethods.";

    public const string UnknownAuthenticationMethod = "Unknown authentication method.";
    // Authentication

    // Progress
    public const string NotAwaitingResponse = "Not awaiting response.";
    // Progress

    // Other
    public const string UnexpectedDataAfterEnd = "Unexpected data following end of data.";

    public const string AlreadyAuthenticated = "Already authenticated.";

    /// <summary>
    /// {0} names the authentication method that needs a username and password.
    /// </summary>
    public const string CredentialsRequired = "You have to specify username and password for " +
                                  "'{0}' authentication method.";

    public const string StreamNotWritable = "Stream is not writable.";
    // Other

    #endregion

    #region Authentication

    public const string BadDigestMd5Response = "Bad DIGEST-MD5 response was received from the server.";

    #endregion

    /// <summary>
    /// This is the only static readonly field; every other member is const. So this one cannot be
    /// used where C# requires a constant expression, such as attribute arguments or case labels.
    /// </summary>
    public static readonly string CompactFrameworkNotSupported =
        "This version of Quatezo POP3 does not support .NET Compact Framework. Please use the CF version.";
}

#endregion
