using System.IO;
using System.Text;
using Quatezo.Net;
using Quatezo.IO;
using System.Collections;
internal class FtpListingStream : MemoryStream
{
// Receives the data of a directory listing as it is written, splits it
// into lines and hands each line on. If a list item received event handler
// was given, it is raised for each accepted item and may cancel the listing
// or the adding of the item.
    protected readonly Ftp ftp;

    private readonly Encoding encoding;
    private readonly FtpListItemReceivedEventHandler listItemReceived;
    private readonly FtpListingCommand listingCommand;
    private readonly ArrayList names;

    // Indicates cancellation of the current list method (set in the event handler)
    private bool cancelled;

    // Items that do not match are not reported to the application, unless
    // it is a directory and the caller wants directories returned as well.
    private readonly SearchCondition searchCondition;

    // Indicates the caller wants subdirs to match as well as files
    private readonly bool includeDirectories;
    protected readonly string directoryPath;

    // Returns true if event arguments indicated further processing to be cancelled.
    public bool IsCancelled => cancelled;

    public FtpListingStream(
        Ftp ftp,
        SearchCondition searchCondition,
        bool includeDirectories,
        string directoryPath,
        FtpListItemReceivedEventHandler listItemReceived,
        FtpListingCommand listingCommand,
        ArrayList names)
    {
        this.ftp = ftp;
        this.searchCondition = searchCondition;
        this.includeDirectories = includeDirectories;
        this.directoryPath = directoryPath;
        if (this.ftp != null)
        {
            encoding = this.ftp.GetCommandEncoding();
        }

        this.listItemReceived += listItemReceived;
        this.listingCommand = listingCommand;
        this.names = names;
    }

    private static int FindNewLine(byte[] buffer, int offset, int count)
    {
        for (int i = 0; i < count; i++)
        {
            int index = offset + i;
            if (buffer[index] == (byte)'\n')
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Indicates if item matches required criteria. If not, returns false and
    /// callers are required to skip processing the item. The line and the item
    /// are passed by reference and are set to null when the event handler
    /// cancels adding the item.
    /// </summary>
    protected bool AcceptItem(ref string line, ref FtpFileInfo item)
    {
        // A directory that fails the search condition is still accepted when directories were
        // asked for. An item of null, for a raw name line, is never filtered.
        if (item != null && searchCondition != null && !item.Matches(searchCondition))
        {
            // Caller wants to match also directories, and
            // it is a directory
            if (!item.IsDirectory || !includeDirectories)
            {
                // The file is not accepted
                return false;
            }
        }


        // Once cancelled, the handler is not raised again for any later item.
        if (cancelled)
        {
            // Our client has quit - do nothing with this item. The caller
            // will find out for itself that the data connection will not
            // be completed.
            return false;
        }

        if (listItemReceived != null)
        {
            // Tell the world
            FtpListItemReceivedEventArgs e =
                new FtpListItemReceivedEventArgs(listingCommand, line, item);

            listItemReceived(ftp, e);
            
            // Did our client cancel?
            cancelled = e.ShouldAbort;

            // Accepting an item but clearing both references means the caller adds nothing. It
            // still returns true so that cancellation is read separately.
            if (e.ShouldSkip)
            {
                // Our client has requested us to cancel the add
                line = null;
                item = null;
            }
        }

        return true;
    }

    public virtual void ParseLine(string line)
    {
        // Blank lines, including those made only of line breaks, are ignored.
        if (line.Length == 0)
        {
            return;
        }

        FtpFileInfo item = null;
        if (AcceptItem(ref line, ref item) == false)
        {
            return;
        }

        if (line != null)
        {
            // Only names are collected here. The names list must be non-null whenever this base
            // method is used.
            names.Add(line);
        }
    }

    private void ProcessLine(byte[] buffer, int offset, int count)
    {
        if (cancelled)
        {
            return;
        }

        // Reduce Count by trailing CR, LF and CR-LF characters
        bool done = false;
        // Strips every trailing CR and LF, so lines ending in LF, CR-LF or extra CR characters
        // decode to the same text.
        while (count > 0 && !done)
        {
            byte last = buffer[offset + count - 1];
            if (last == '\n' || last == '\r')
            {
                count--;
            }
            else
            {
                // Anything else - done with this loop
                done = true;
            }
        }

        // The encoding is only set when an Ftp instance was given. When none was, this line
        // depends on it having been set some other way.
        string line = encoding.GetString(buffer, offset, count);
        
        ParseLine(line);
    }

    public override void Write(
        byte[] buffer,
        int offset,
        int count)
    {
        if (cancelled)
        {
            return;
        }

        // When part of a line is held over from an earlier write, the first newline of this chunk
        // ends it. Otherwise the held text would be split away from its continuation.
        if (Length > 0)
        {
            // We might have some remainder, otherwise don't
            // bother with this part 
            int newLineIndex = FindNewLine(buffer, offset, count);

            if (newLineIndex < 0)
            {
                base.Write(buffer, offset, count);
                return;
            }

            int length = newLineIndex - offset;

            base.Write(buffer, offset, length);

            // Skips the consumed text and its newline. For example, with offset 10, count 20 and
            // newline at 14, length is 4, count becomes 15 and offset 15.
            count -= length + 1;
            offset = newLineIndex + 1;

            // GetBuffer returns the whole backing array, so only the first Length bytes hold the
            // joined line.
            ProcessLine(
                GetBuffer(), 0, (int)Length);

            // Empties the stream so that the next chunk starts a new line. The loop below may
            // store a new tail.
            SetLength(0);
        }
        // Each complete line is handed on straight from the caller's buffer. Text after the last
        // newline is kept in the stream for the next write or for Close.
        for (/* Empty */; /* Empty */; /* Empty */)
        {
            int lineEnd = FindNewLine(buffer, offset, count);

            if (lineEnd < 0)
            {
                // no new lines
                base.Write(buffer, offset, count);
                break;
            }

            int lineLength = lineEnd - offset;

            ProcessLine(buffer, offset, lineLength);

            count -= lineLength + 1;
            offset = lineEnd + 1;
        }
    }

    public override void Close()
    {
        if (cancelled)
        {
            return;
        }

        // A listing whose last line has no newline leaves that line in the stream. It is only
        // processed here, and an empty remainder is dropped by the length check.
        ProcessLine(GetBuffer(), 0, (int)Length);

        base.Close();
    }
}
