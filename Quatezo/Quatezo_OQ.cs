using System;
using Quatezo.Net.Mail;

#region Class Quatezo_OQ

/// <summary>
/// Error and status messages used by the POP3 client.
/// </summary>
internal static class Quatezo_OQ
{
    #region Error

    /// <summary>
    /// Texts with {0} are format strings and need a string.Format argument. Adding or removing a
    /// placeholder changes what every caller has to pass.
    /// </summary>
    public const string Quatezo_XNF = 
        "Pop3MessageCollection already contains message with unique ID '{0}'.";

    public const string Quatezo_YNF =
        "Pop3MessageCollection already contains message with sequence number '{0}'.";

    public const string Quatezo_AOF =
        "Pop3MessageCollection does not contain the message.";

    /// <summary>
    /// This range text must match the check on sequence numbers: greater than 0 and less than
    /// Int32.MaxValue.
    /// </summary>
    public const string Quatezo_NOF =
        "Specified sequence number is out of range. Must be greater than 0 and " +
        "less than Int32.MaxValue.";

    public const string Quatezo_RFF = "No fields specified.";

    public const string Quatezo_N8G = "POP3 message list contains more than one message with an identical sequence number '{0}'.";

    public const string Quatezo_L8G = "POP3 message list contains more than one message with an identical unique ID '{0}'.";

    /// <summary>
    /// This is the same text as the literal thrown by the line reader in Quatezo_NQ, which does not
    /// use this constant. Change both together.
    /// </summary>
    public const string Quatezo_U8G = "POP3 response is too long.";

    public const string Quatezo_SBF = "Invalid POP3 response.";

    public const string Quatezo_CAF = "Pop3Client object was disposed while an operation was in progress.";

    public const string Quatezo_R2B = "Pop3Client object was disposed.";

    public const string Quatezo_TQF = "Abort timeout exceeded.";

    /// <summary>
    /// Quatezo_UOC is also the name of the timeout property on the TLS socket, but it is unrelated
    /// to this constant.
    /// </summary>
    public const string Quatezo_UOC = "Timeout exceeded.";

    public const string Quatezo_Z9E = "The operation was aborted.";
    
    /// <summary>
    /// Quatezo_A9G below has the same text. Both constants exist, so both must be updated if the
    /// wording changes.
    /// </summary>
    public const string Quatezo_W8G = "Invalid transfer type.";
    
    public const string Quatezo_X8G = "Invalid item type.";

    public const string Quatezo_Y8G = "Invalid proxy type.";

    public const string Quatezo_Q9E = "Not connected to the server.";

    public const string Quatezo_NWC = "Already connected to the server.";

    /// <summary>
    /// {0} is filled with a description of the client's current state.
    /// </summary>
    public const string Quatezo_Z8G = "Cannot flush control connection because the Pop3Client " +
                                  "object is {0}.";

    public const string Quatezo_WAF = "Cannot send command to the server because the response for " +
                                  "previous one was not received.";

    public const string Quatezo_VYC = "Local path is not a file path or you do not have " +
                                  "permission to access it.";

    public const string Quatezo_U7G = "Message number mismatch.";

    public const string Quatezo_H9E = "Another operation is pending.";

    // Lock
    public const string Quatezo_K9E = "Pop3Client object is not locked.";
    // Lock

    // TransferItem
    public const string Quatezo_A9G = "Invalid transfer type.";
    // TransferItem

    // Socket
    public const string Quatezo_G6G = "Unable to parse server response.";

    public const string Quatezo_LKF = "Unclassifiable POP3 error.";
    
    /// <summary>
    /// This matches the literal text thrown by Quatezo_NQ when a receive returns zero bytes.
    /// </summary>
    public const string Quatezo_FSE = "The server has closed the connection.";
    
    public const string Quatezo_B9G = "Error while receiving response from the server.";

    public const string Quatezo_C9G = "Error while sending request to the server.";

    public const string Quatezo_D9G = "Error while transferring data.";

    // Authentication
    public const string Quatezo_T9E = "The operation cannot be performed before a successful login.";

    public const string Quatezo_MIF = "Authentication method '{0}' is not supported by the server. " +
                                  "Consider using 'Auto' or use another method from the list returned by " +
                                  "SupportedAuthenticationMethods.";

    public const string Quatezo_VEF = "Unknown authentication method.";
    // Authentication

    // Progress
    public const string Quatezo_F8G = "Not awaiting response.";
    // Progress

    // Other
    public const string Quatezo_T8G = "Unexpected data following end of data.";

    public const string Quatezo_KIF = "Already authenticated.";

    public const string Quatezo_JIF = "You have to specify username and password for " +
                                  "'{0}' authentication method.";

    public const string Quatezo_MJF = "Stream is not writable.";
    // Other

    #endregion

    #region Authentication

    public const string Quatezo_DFF = "Bad DIGEST-MD5 response was received from the server.";

    #endregion

    /// <summary>
    /// This is static readonly rather than const, so other assemblies read the value at run time
    /// instead of compiling in a copy.
    /// </summary>
    public static readonly string Quatezo_U9E =
        "This version of Quatezo POP3 does not support .NET Compact Framework. Please use the CF version.";
}

#endregion
