namespace Quatezo.IO;

using System;

/// <summary>Provides information that accompanies remote file system state change events.</summary>
[Serializable]
public class RemoteFileSystemStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// Both states are captured once at construction and never change, so handlers see the exact
    /// transition that raised the event even if the file system moves on.
    /// </summary>
    private readonly RemoteFileSystemState _state;
    private readonly RemoteFileSystemState _oldState;

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="RemoteFileSystemStateChangedEventArgs" /> class.</summary>
    internal RemoteFileSystemStateChangedEventArgs( RemoteFileSystemState oldState, RemoteFileSystemState state )
    {
        // The constructor takes the old state first, the reverse of the property order; callers
        // must pass arguments in this order or the transition reads backwards.
        _oldState = oldState;
        _state = state;
    }

    #endregion  // Constructors

    /// <summary>Gets the new file system state.</summary>
    public RemoteFileSystemState State => _state;

    /// <summary>Gets the old file system state.</summary>
    public RemoteFileSystemState OldState => _oldState;
}
