namespace Quatezo.IO;

using System;

/// <summary>Delegate representation for the FileSystemProgress event handler, which will process a FileSystemProgress event.</summary>
/// <param name="sender">FileSystem firing an event.</param>
/// <param name="e">Contains the arguments of the event.</param>
public delegate void FileSystemProgressEventHandler( object sender, FileSystemProgressEventArgs e );
