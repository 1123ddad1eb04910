namespace Quatezo.IO;

using System;

/// <summary>Provides information that accompanies synchronized changed events.</summary>
[Serializable]
public class SyncAppliedChangeEventArgs : EventArgs
{
    /// <summary>
    /// All three values are fixed when the event is raised; handlers get a read-only report of a
    /// change already applied.
    /// </summary>
    private readonly SyncChangeType _changeType;
    private readonly IFileInfo _newFile;
    private readonly IFileInfo _oldFile;

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="SyncAppliedChangeEventArgs" /> class.</summary>
    internal SyncAppliedChangeEventArgs( SyncChangeType changeType, IFileInfo newFile, IFileInfo oldFile )
    {
        // The new or old file may be null, depending on the change type, so handlers should check
        // for null before using either.
        _changeType = changeType;
        _newFile = newFile;
        _oldFile = oldFile;
    }

    #endregion  // Constructors

    /// <summary>Gets the applied change type.</summary>
    public SyncChangeType ChangeType => _changeType;

    /// <summary>Gets the file to transfer to the destination file system after synchronization.</summary>
    public IFileInfo NewFile => _newFile;

    /// <summary>Gets the file being replaced during synchronization.</summary>
    public IFileInfo OldFile => _oldFile;
}

/// <summary>Provides information that accompanies synchronizing changed and changing events.</summary>
[Serializable]
public class SyncApplyingChangeEventArgs : EventArgs
{
    #region Fields  // Private

    private readonly SyncChangeType _changeType;
    private readonly IFileInfo _newFile;
    private readonly IFileInfo _currentFile;
    /// <summary>
    /// Starts false, so the change is applied unless a handler sets SkipChange to true before the
    /// event returns.
    /// </summary>
    private bool _skipChange;

    #endregion  // Fields

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="SyncApplyingChangeEventArgs" /> class.</summary>
    internal SyncApplyingChangeEventArgs( SyncChangeType changeType, IFileInfo newFile, IFileInfo currentFile )
    {
        _changeType = changeType;
        _newFile = newFile;
        _currentFile = currentFile;
    }

    #endregion  // Constructors

    /// <summary>Gets the pending change type.</summary>
    public SyncChangeType ChangeType => _changeType;

    /// <summary>Gets the file to transfer to the destination file system after synchronization.</summary>
    public IFileInfo NewFile => _newFile;

    /// <summary>
    /// Gets the file to be replaced during synchronization unless before the synchronization of
    /// the specified file is completed its synchronization is skipped / cancelled by SkipChange property being set to true.
    /// </summary>
    public IFileInfo CurrentFile => _currentFile;

    /// <summary>Gets or sets the value which indicates whether skips current file synchronization.</summary>
    public bool SkipChange
    {
        get { return _skipChange; }
        // Any handler can set or clear this; with several handlers attached, the last one to run
        // decides whether the change is skipped.
        set { _skipChange = value; }
    }
}
