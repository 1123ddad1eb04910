using System;
using Quatezo.Net;
using Quatezo.IO;
/// <summary>
/// Parses each line into an item and collects the accepted ones. A line that may be the first half
/// of a VMS entry is held back until the next line shows whether it continues.
/// </summary>
internal class FtpFileInfoCollector : FtpListingStream
{
    private readonly FtpFileInfoCollection items;
    private readonly FtpListingCommand listingCommand;
    private string pendingLine;
    private FtpFileInfo pendingItem;

    // Number of parsed items, including those that were not accepted
    private int itemCount;

    public FtpFileInfoCollector(
        FtpFileInfoCollection items,
        FtpListingCommand listingCommand)
        :
        base(null, null, false, null, null,
            FtpListingCommand.List, null)
    {
        this.items = items;
        this.listingCommand = listingCommand;
    }

    public FtpFileInfoCollector(
        Ftp ftp,
        SearchCondition searchCondition,
        bool includeDirectories,
        string directoryPath,
        FtpListItemReceivedEventHandler listItemReceived,
        FtpListingCommand listingCommand)
        :
        base(
        ftp,
        searchCondition,
        includeDirectories,
        directoryPath,
        listItemReceived,
        listingCommand,
        null)
    {
        items = new FtpFileInfoCollection();
        this.listingCommand = listingCommand;
    }

    public FtpFileInfoCollection GetItems()
    {
        if (pendingLine != null)
        {
            AddItem(pendingLine, pendingItem);
            pendingItem = null;

            pendingLine = null;
        }

        // The count includes items that were filtered out or cancelled, so it can be larger than
        // the number of items collected.
        items.unfilteredCount = itemCount;

        return items;
    }

    private void AddItem(string line, FtpFileInfo item)
    {
        // This is counted before filtering, so rejected items are included in the total.
        itemCount++;

        if (AcceptItem(ref line, ref item) == false)
        {
            return;
        }

        if (item != null)
        {
            item.FullName = directoryPath != null ?
                FileSystemPath.Combine(directoryPath, item.Name) :
                item.Name;

            items.AddIfNew(item);
        }

        pendingLine = null;

        pendingItem = null;
    }

    public override void ParseLine(string line)
    {
        if (line.Length == 0)
        {
            return;
        }

        if (pendingLine != null)
        {
            // Attempt to make sense of second or subsequent lines
            // on a long entry
            if (line.Length > 0 && line[0] == ' ')
            {
                // Stitch the preceding list line with the current one
                string combinedLine = pendingLine + line;
                FtpFileInfo combinedItem = FtpFileInfo.Parse(ftp, combinedLine);
                if (combinedItem != null && combinedItem.System == FtpFileOs.Vms)
                {
                    // Everything appears to be groovy so go with this
                    AddItem(combinedLine, combinedItem);
                    pendingItem = null;

                    pendingLine = null;

                    return;
                }
            }

            // Something didn't work out here, so add what
            // we got and hit the reset button.
            AddItem(pendingLine, pendingItem);
            pendingItem = null;

            pendingLine = null;
        }

        FtpFileInfo item =
            FtpFileInfo.Parse(ftp, line, listingCommand);

        // Lines that fail to parse are dropped, and they do not raise the handler.
        if (item != null)
        {
            // A line with a semicolon version number whose system
            // could not be told may continue on the next line
            if (listingCommand == FtpListingCommand.List &&
                item.System == FtpFileOs.Unknown &&
                line.IndexOf(';') > 0)
            {
                // Hold this item over until we can see
                // whether there is more information in
                // the following list line.
                pendingLine = line;
                pendingItem = item;

                return;
            }

            AddItem(line, item);

            pendingLine = null;

            pendingItem = null;
        }
    }
}
