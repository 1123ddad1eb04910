namespace Quatezo.IO;

using System;

/// <summary>Provides information that accompanies the skipped change events of synchronization.</summary>
[Serializable]
public class SyncSkippedChangeEventArgs : EventArgs
{
    private readonly SyncChangeType _changeType;
    private readonly IFileInfo _newFile;
    private readonly IFileInfo _oldFile;

    /// <summary>Initializes a new instance of the <see cref="SyncSkippedChangeEventArgs" /> class.</summary>
    internal SyncSkippedChangeEventArgs( SyncChangeType changeType, IFileInfo newFile, IFileInfo oldFile )
    {
        _changeType = changeType;
        _newFile = newFile;
        _oldFile = oldFile;
    }

    /// <summary>Gets the skipped change type.</summary>
    public SyncChangeType ChangeType => _changeType;

    /// <summary>Gets the file that would have been transferred to the destination file system.</summary>
    public IFileInfo NewFile => _newFile;

    /// <summary>Gets the file that would have been replaced or deleted.</summary>
    public IFileInfo OldFile => _oldFile;
}
