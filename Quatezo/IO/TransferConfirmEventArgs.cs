namespace Quatezo.IO;

using System;
using Quatezo;

/// <summary>Provides information that accompany file already exists confirmation events.</summary>
[Serializable]
public class TransferConfirmEventArgs : EventArgs
{
    /// <summary>
    /// The constructor sets the initial next action directly without CanPerform, so the starting
    /// value need not be one of the possible actions; only later assignments are checked.
    /// </summary>
    private TransferConfirmNextActions _nextAction;
    private readonly string _message;
    /// <summary>
    /// Stays null until a handler sets it; a null value means no alternative name was chosen.
    /// </summary>
    private string _newName;
    private readonly TransferConfirmReason _confirmReason;
    private readonly TransferConfirmNextActions _possibleActions;
    private readonly System.Exception _exception;
    private readonly FileSystem _sourceFileSystem;
    private readonly IFileInfo _sourceFileInfo;
    private readonly FileSystem _destinationFileSystem;
    private readonly IFileInfo _destinationFileInfo;

    #region Constructors

    /// <summary>Initializes a new instance of the TransferConfirmEventArgs class.</summary>
    internal TransferConfirmEventArgs( string message, FileSystem sourceFileSystem, IFileInfo sourceFileInfo, FileSystem destinationFileSystem, IFileInfo destinationFileInfo, TransferConfirmNextActions nextAction, TransferConfirmNextActions possibleActions, System.Exception exception, TransferConfirmReason confirmReason )
    {
        _message = message;
        _exception = exception;
        _nextAction = nextAction;
        _possibleActions = possibleActions;
        _sourceFileSystem = sourceFileSystem;
        _sourceFileInfo = sourceFileInfo;
        _destinationFileSystem = destinationFileSystem;
        _destinationFileInfo = destinationFileInfo;
        _confirmReason = confirmReason;
    }

    #endregion  // Constructors

    #region Methods  // Public

    /// <summary>Returns whether an action can be selected.</summary>
    public bool CanPerform( TransferConfirmNextActions action )
    {
        // A bitwise test: it returns true if any bit of the action is allowed. A combined value
        // therefore passes when only one of its flags is possible, and a zero value always fails.
        return ( ( action & _possibleActions ) != 0 );
    }

    #endregion  // Methods

    /// <summary>Gets the exception being thrown by the current operation.</summary>
    public System.Exception Exception => _exception;

    /// <summary>Gets or sets alternative name for source file on destination.</summary>
    public string NewName
    {
        get { return _newName; }
        set
        {
            // The value should be a file name only, without directory separators.
            if ( value == null ) throw new System.ArgumentNullException( "value", "Path cannot be null." );
            if ( value.Length == 0 ) throw new System.ArgumentException( "Path cannot be empty.", "value" );
            // Reading DestinationFileSystem here means setting NewName throws
            // NullReferenceException when the event was built without a destination file system.
            if ( value.IndexOfAny( _destinationFileSystem.InvalidPathChars ) >= 0 ) throw new System.ArgumentException( string.Format( "NewName '{0}' contains one or more invalid characters. File name cannot be change to the specified name.", value ), "value" );
            // Only a bare file name is accepted. For example, "a.txt" passes, but a name
            // containing a destination separator such as "/" is rejected so the file cannot be
            // moved to another directory.
            if ( value.IndexOfAny( _destinationFileSystem.DirectorySeparators ) >= 0 ) throw new System.ArgumentException( string.Format( "NewName '{0}' contains one or more directory separators which are not allowed.", value ), "value" );
            _newName = value;
        }
    }

    /// <summary>Gets the user selectable possible next actions.</summary>
    public TransferConfirmNextActions PossibleNextActions => _possibleActions;

    /// <summary>Gets or sets the action to perform next.</summary>
    public TransferConfirmNextActions NextAction
    {
        get { return _nextAction; }
        set
        {
            // Rejecting an action that is not allowed here keeps a handler from choosing an option
            // the transfer cannot carry out in its current state.
            if ( !CanPerform( value ) )
                throw new ArgumentException( string.Format( "The specified action ({0}) cannot be selected in the current state. Use Actions property or CanPerform method to determine whether an action is possible.", value ), "value" );
            _nextAction = value;
        }
    }

    /// <summary>Gets the messsage in the confirmation dialog specifies the current status.</summary>
    public string Message => _message;

    /// <summary>Gets the reason of the confirmation.</summary>
    public TransferConfirmReason ConfirmReason => _confirmReason;

    /// <summary>Gets the source file system.</summary>
    public FileSystem SourceFileSystem => _sourceFileSystem;

    /// <summary>Gets the file to transfer to the destination file system.</summary>
    public IFileInfo SourceFileInfo => _sourceFileInfo;

    /// <summary>Gets the destination file system.</summary>
    public FileSystem DestinationFileSystem => _destinationFileSystem;

    /// <summary>Gets the file being replaced during the transfer operation.</summary>
    public IFileInfo DestinationFileInfo => _destinationFileInfo;
}
