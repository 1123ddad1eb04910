using System;

/// <summary>
/// A message with one Exception argument binds to the inner-exception constructor, not the format
/// one. A malformed pattern makes string.Format throw FormatException, so this exception is never
/// created.
/// </summary>
[Serializable]
internal class MailLibraryException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MailLibraryException"/> class.
    /// </summary>
    /// <param name="message">The exception message.</param>
    public MailLibraryException(string message) 
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MailLibraryException"/> class.
    /// </summary>
    /// <param name="message">The exception message.</param>
    /// <param name="inner">The inner exception.</param>
    public MailLibraryException(string message, Exception inner) 
        : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MailLibraryException"/> class.
    /// </summary>
    /// <param name="format">The message format.</param>
    /// <param name="args">The format arguments.</param>
    internal MailLibraryException(string format, params object[] args) 
        : base(string.Format(format, args))
    {
    }
}
