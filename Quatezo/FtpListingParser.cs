using System;
using System.Collections.Generic;
using System.Globalization;
using Quatezo.Net;

/// <summary>
/// Provides static methods for parsing directory listings.
/// </summary>

internal static class FtpListingParser
{
    /// <summary>
    /// Three-letter month abbreviations in several languages.
    /// The index modulo 12 gives the month.
    /// </summary>
    static readonly string[] MonthNames = {
                                  "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec",
                                  "gen", "f" + 'é' + 'v', "m" + 'ä' + "r", "avr", "mai", "jui", "jui", "aou", "set", "okt", "nov", "déc",
                                  "jän", "fev", "maa", "abr", "maj", "giu", "lug", "ago", "oca", "out", "nov", "dez", "ene", "ben", "adi", "fal", "mag", "şub", "may", "ago", "gen", "ott", "dic",
                                  "dic", "de" + 'ć', "januar", "februar", "mars", "mei", "maj", "juni", "ag", "augusti", "september", "oktober", "des"
                              };
    /// <summary>
    /// Start of an ANSI escape sequence that may appear around file names. We need to ignore them.
    /// Example: "r\e[1;4m00-plus-tsi.txt\e[m"
    /// </summary>
    const String AnsiEscapeStart= "\u001B[";


    /// <summary>
    /// Deduces the year if it is not available. Most FTP servers send back just month, day and time.
    /// 
    /// The date is built in the previous year. If it lies less than 350 days back, the previous year
    /// is taken, otherwise the current one. If the date cannot be built, the current year is returned.
    /// 
    /// Well, we never know, but there is no better idea.
    /// </summary>
    /// <param name="month">A month.</param>
    /// <param name="day">A day in month.</param>
    /// <returns>A year when this event actually happened.</returns>
    static int DeduceYear(int month, int day)
    {
        // Any month and day that cannot form a date in the previous year, such as 29 February in a
        // non-leap year, makes the constructor throw, and the catch returns the current year
        // instead.
        try
        {
            int deduced = DateTime.Now.Year - 1;
            TimeSpan t = DateTime.Now - new DateTime(deduced, month, day);

            // A date within 350 days of now is taken as last year. A later one would lie in the
            // future or nearly a year back, so the current year is used.
            if (t.TotalDays < 350)
                return deduced;

            return deduced + 1;
        }
        catch
        {
            return DateTime.Now.Year;
        }
    }

    #region Helper methods

    /// <summary>
    /// Safely parses a string into a long integer. Tries to avoid exceptions 
    /// as much as possible.
    /// </summary>
    /// <param name="text">String to parse.</param>
    /// <returns>A long integer, success or not, -1 means failure.</returns>
    static long ParseLong(string text)
    {
        if (text == null) return -1;
        // The digit check rejects signs, spaces and empty-looking input before Parse is tried.
        // Parse only fails here on overflow or an empty string.
        for (int n = 0; n < text.Length; n++) if (!Char.IsDigit(text[n])) return -1;
        try
        { return Int64.Parse(text); }
        catch
        { }
        return -1;
    }

    /// <summary>
    /// Safely parses a string into an integer. Tries to avoid exceptions 
    /// as much as possible.
    /// </summary>
    /// <param name="text">String to parse.</param>
    /// <returns>An integer, success or not, -1 means failure.</returns>
    static int ParseInt(string text)
    {
        if (text == null) return -1;
        // Same digit check as ParseLong. Values above Int32.MaxValue fall to the catch and give
        // -1.
        for (int n = 0; n < text.Length; n++) if (!Char.IsDigit(text[n])) return -1;
        try
        { return Int32.Parse(text); }
        catch
        { }
        return -1;
    }

    /// <summary>
    /// Tries to find a month in a given string. Understands three-letter month
    /// abbreviations in several languages.
    /// </summary>
    /// <param name="text">A string to find the month in.</param>
    /// <returns>0 on failure, otherwise 1..12.</returns>
    static int ParseMonth(string text)
    {
        // Text must not be null. ToLower uses the current culture, which can change how non-ASCII
        // letters are matched.
        if (text.Length == 3) // only three-letter abbreviations are known
        {
            text = text.ToLower(); // month list is comprised only of lower case 
            for (int n = 0; n < MonthNames.Length; n++)
            {
                // for example: "jan"
                if (text == MonthNames[n])
                {
                    // the index modulo 12 gives the month
                    return ((n % 12) + 1);
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Extracts the next “word” from input string.
    /// </summary>
    /// <param name="text">String to process.</param>
    /// <param name="index">Index starting word to extract (pass 0 by default).
    /// Updated with the index just past this “word.”
    /// If returned null, this value is -1.</param>
    /// <returns>Extracted “word” or null if there are no words remaining in input string.</returns>
    static string NextWord(string text, ref int index)
    {
        // Bad index supplied
        if (index < 0 || index > text.Length)
        {
            // Once index is -1, every later call also returns null. This lets callers chain
            // NextWord without checking index.
            index = -1;
            return null;
        }

        if (index == text.Length)
        { index = -1; return null; }

        // Leading spaces and tabs are skipped. A line ending in whitespace yields null rather than
        // an empty word.
        while (text[index] == ' ' || text[index] == '\t')
        {
            index++;
            if (index == text.Length)
            { index = -1; return null; }
        }

        // read to the end of word
        int n = index;
        while (text[index] != ' ' && text[index] != '\t')
        {
            index++;
            // The last word of the line ends at the string end, and index is left equal to
            // text.Length, not -1.
            if (index == text.Length) break;
        }
        return text.Substring(n, index - n);
    }

    #endregion

    #region Parser methods

    static FtpFileInfo ParseEplf(Ftp ftp, string line)
    {
        // EPLF lines start with '+'
        if (line[0] != '+') return null;

        // Even server might not send \t
        FtpFileType type = FtpFileType.File;
        long size = 0;
        DateTime modified = DateTime.Now;

        // j marks start of capabilities list
        for (int j = 1, n = 1; n < line.Length; n++)
        {
            // end of caps list
            if (line[n] == '\t')
            {
                // Everything after the first tab is the name, including any further tabs or
                // spaces.
                string name = line.Substring(n + 1, line.Length - n - 1);
                return CreateFileInfo(ftp, line, FtpFileOs.EpLf, name, size, type, modified, null);
            }

            // other capabilities
            if (line[n] != ',') continue;

            // Only the first character of each comma-terminated fact decides its meaning. The fact
            // just before the tab has no comma, so it is never read.
            switch (line[j])
            {
                // directory
                case '/':
                    type = FtpFileType.Directory;
                    break;

                // file
                case 'r':
                    type = FtpFileType.File;
                    break;

                // size
                case 's':
                    // A size fact with anything but digits gives -1, which CreateFileInfo later
                    // clamps to 0.
                    size = ParseLong(line.Substring(j + 1, n - j - 1));
                    break;

                // modification time
                case 'm':
                    // starting 1st jan, 1970 UTC
                    try
                    {
                        long seconds = Int64.Parse(line.Substring(j + 1, n - j - 1));
                        // DateTime ticks are 100 ns, so one second is 10,000,000 ticks.
                        // 62135596800 is the number of seconds from 0001-01-01 to 1970-01-01, so
                        // seconds = 0 gives 1970-01-01 00:00. The result has Unspecified kind,
                        // which ToLocalTime treats as UTC.
                        modified = new DateTime(10000000L * (seconds + 62135596800L)).ToLocalTime();
                    }
                    catch
                    { }
                    break;

                // unimportant fields like uid, device id, creation time, etc.
                default:
                    break;
            }

            // j moves past the comma, so the next fact's first character is its type letter.
            j = n + 1;
            continue;
        }

        // traversed the string with no tab => not a valid EPLF listing
        return null;
    }

    /// <summary>
    /// Parses selected fields from MLSx listing – machine-processing friendly listing with FactXML data.
    /// </summary>
    /// <param name="line">Single listing line to parse.</param>
    /// <param name="fileName">File name comprises of symbols after the separator.</param>
    /// <returns>Valid FactXML structure string on success, NULL on failure.</returns>
    static string SplitFacts(string line, out string fileName)
    {
        // settings
        fileName = null;

        // the first "; " separates the facts from the file name
        int ndxSeparator = line.IndexOf("; ", StringComparison.Ordinal);
        string as_FactXML;

        // no such separator, fall back to the first space
        if (ndxSeparator == -1)
        {
            ndxSeparator = line.IndexOf(' ');
            if (ndxSeparator == -1) return null;

            fileName = line.Substring(ndxSeparator + 1, line.Length - ndxSeparator - 1);
            // Without "; " the file name follows the first space. A ';' is appended so the last
            // fact is terminated like the others.
            as_FactXML = line.Substring(0, ndxSeparator) + ";";
        }
        else
        {
            // The two-character separator is skipped, so the name starts right after "; ".
            fileName = line.Substring(ndxSeparator + 2, line.Length - ndxSeparator - 2);
            as_FactXML = line.Substring(0, ndxSeparator);
        }

        // skip “directory .” and “directory ..”
        return (fileName == "." || fileName == "..")
                ? null
                : as_FactXML;
    }

    /// <summary>
    /// Parses MLSD listing (fields delimited by semicolon + space, server might send empty space before filename).
    /// http://tools.ietf.org/html/draft-ietf-ftpext-mlst-16
    /// </summary>
    /// <param name="ftp">Ftp object.</param>
    /// <param name="line">Line to parse.</param>
    /// <returns></returns>
    internal static FtpFileInfo ParseMlsd(Ftp ftp, string line)
    {
        // separator not found so it's not a valid MLSD single row
        string fileName;
        var as_FactXML = SplitFacts(line, out fileName);
        if (as_FactXML == null)
            return null;

        // default values
        long size = 0;
        FtpFileType type = FtpFileType.File;
        DateTime modified = DateTime.Now;

        for (int n = 0; n < as_FactXML.Length; )
        {
            int eq = as_FactXML.IndexOf('=', n);
            // A fact without '=' rejects the whole line rather than skipping the fact.
            if (eq < 0) return null;

            int sep = as_FactXML.IndexOf(';', eq);
            // The last fact may lack a trailing ';'. It then runs to the end of the string.
            if (sep < 0) sep = as_FactXML.Length;

            string key = as_FactXML.Substring(n, eq - n).ToLower(CultureInfo.InvariantCulture);
            string val = as_FactXML.Substring(eq + 1, sep - eq - 1);

            // n moves past the ';'. With the appended ';' this ends the loop exactly at the string
            // end.
            n = sep + 1;

            switch (key)
            {
                case "size":
                    size = ParseLong(val);
                    break;

                case "type":
                    switch (val.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "file": type = FtpFileType.File; break;
                        case "dir": type = FtpFileType.Directory; break;
                        // Types other than file and dir, including cdir, pdir and os.*, reject the
                        // line, so only real entries are returned.
                        default: return null;
                    }
                    break;

                case "modify":
                    // cutting off the optional fractional seconds
                    int dot = val.IndexOf('.');
                    double milliseconds = 0;

                    if (dot > -1)
                    {
                        string frac = val.Substring(dot);
                        try
                        {
                            // The fraction keeps its leading dot, so ".5" parses as 0.5 and gives
                            // 500 ms.
                            milliseconds = Double.Parse(frac, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture) * 1000;
                        }
                        catch (FormatException)
                        { }
                        val = val.Substring(0, dot);
                    }

                    try
                    {
                        // The parsed time has Unspecified kind, which ToLocalTime treats as UTC
                        // before converting.
                        modified = DateTime.ParseExact(val, "yyyyMMddHHmmss", CultureInfo.InvariantCulture).ToLocalTime();

                        if (milliseconds != 0)
                            modified = modified.AddMilliseconds(milliseconds);
                    }
                    catch (FormatException)
                    {
                        // A malformed modify fact falls back to the current time instead of
                        // rejecting the entry.
                        modified = DateTime.Now;
                    }
                    break;

                // skip
                default: break;
            }
        }

        return CreateFileInfo(ftp, line, FtpFileOs.Mlsd, fileName, size, type, modified, null);
    }

    /// <summary>
    /// Needed to find out if a line from MLSD (or just in FactXML) is dirt – PDIR or CDIR and thus must be skipped.
    /// </summary>
    /// <param name="line">Line to parse.</param>
    /// <returns>"file" or "dir" depending on OS marker or real type, NULL if it's a dirt line of PDIR or CDIR.</returns>
    internal static string GetEntryType(string line)
    {
        string fileName;
        var as_FactXML = SplitFacts(line, out fileName);
        if (as_FactXML == null)
            return null;

        for (int n = 0; n < as_FactXML.Length; )
        {
            int eq = as_FactXML.IndexOf('=', n);
            if (eq < 0) return null;

            int sep = as_FactXML.IndexOf(';', eq);
            if (sep < 0) sep = as_FactXML.Length;

            string key = as_FactXML.Substring(n, eq - n).ToLower(CultureInfo.InvariantCulture);
            string val = as_FactXML.Substring(eq + 1, sep - eq - 1);

            n = sep + 1;

            // Only the first type fact decides the result. Later type facts are never read.
            if (key != "type") continue;

            string type_lower = val.ToLower(CultureInfo.InvariantCulture).Trim();
            if (type_lower == "pdir" || type_lower == "cdir")
                return null;
            else if (type_lower.StartsWith("os.", StringComparison.Ordinal))
                return "file";
            else
                return type_lower;
        }

        // Lines with no type fact at all are treated like directory marker lines and give null.
        return null;
    }

    /// <summary>
    /// Tries to parse a line with Unix-style parser.
    /// </summary>
    /// <param name="ftp">Ftp object.</param>
    /// <param name="line">String to parse.</param>
    /// <returns>FTP file info on success, NULL in any other case.</returns>
    static FtpFileInfo ParseUnix(Ftp ftp, string line)
    {
        // The first character must be one of the Unix type letters. This keeps DOS, VMS and other
        // listings from being taken as Unix.
        if ("-bcdlpsI".IndexOf(line[0]) < 0) return null;

        // remove any color codes that may be in the string.
        int index = 0;
        int end;
        // Each escape sequence is removed from ESC[ through the next 'm'. An unterminated sequence
        // rejects the line.
        while ((index = line.IndexOf(AnsiEscapeStart, StringComparison.Ordinal)) >= 0)
        {
            end = line.IndexOf('m', index);
            if (end < 0) return null;
            line = line.Substring(0, index) + line.Substring(end + 1);
        }

        // init
        index = 0;
        long size = 0;
        string word;
        int yyyy = 0, MM = 0, dd = 0, hh = 0, mm = 0;
        FtpFileType type;

        // convert permissions to item type
        switch (line[0])
        {
            case 'd':
                type = FtpFileType.Directory;
                break;

            case 'l':
                type = FtpFileType.Symlink;
                break;

            default:
                type = FtpFileType.File;
                break;
        }

        // permissions
        word = NextWord(line, ref index);
        if (word == null) return null;

        FtpFilePermissions permissions = FtpFilePermissions.None;
        // Only the standard ten-character form like "drwxr-xr-x" is decoded. Any other length
        // leaves permissions at None.
        if (word.Length == 10)
        {
            var permission = FtpFilePermissions.OwnerRead;
            for (int n = 1; n < 10; n++)
            {
                if (word[n] != '-')
                    permissions |= permission;
                // Each of the nine positions shifts the flag one bit down. The permission flags
                // must therefore be consecutive bits in rwx order, from OwnerRead downwards.
                permission = (FtpFilePermissions)((int)permission >> 1);
            }
        }

        // links or "folder"
        word = NextWord(line, ref index);
        if (word == null) return null;

        var fields = new List<string> { null, null, null, null };
        int ndxFirst = 0;
        int ndxSecond = 1;
        int ndxThird = 2;
        int ndxFourth = 3;

        if (word == null) return null;
        // Some servers write "folder" in place of the link count. The word after it is dropped and
        // the fields keep their placeholders.
        if (word == "folder")
        {
            // skip the word that follows the marker
            word = NextWord(line, ref index);
            if (word == null) return null;
        }
        else
        {
            fields[ndxThird] = word;
            fields[ndxFourth] = NextWord(line, ref index);
        }

        while (true)
        {
            // Words are collected until one parses as a month, so owner, group and size may be
            // absent or extra without breaking the scan.
            word = NextWord(line, ref index);
            if (word == null) return null;

            // parse string, see if a month was conversion successful
            MM = ParseMonth(word);
            if (MM != 0) break;

            // not a month => keep the word and shift the field indexes
            ndxFirst = ndxSecond;
            ndxSecond = ndxThird;
            ndxThird = ndxFourth;

            ndxFourth++;

            fields.Add(word);
        }

        // day
        string dateWord = NextWord(line, ref index);
        if (dateWord == null) return null;

        // A short word after the month is the day, and the word after it is the time or year. A
        // longer word is already the time or year, so the day must be the last word before the
        // month.
        if (dateWord.Length <= 2)
        {
            dd = ParseInt(dateWord);
            dateWord = NextWord(line, ref index);
            if (dateWord == null) return null;

            // the next value is actually group, since numlink usually doesn't show up if it's 1
            ndxFirst = ndxSecond;
            ndxSecond = ndxThird;
            ndxThird = ndxFourth;
            ndxFourth++;

            // add a placeholder for numlink
            fields.Add(null);
        }
        else
        {
            dd = ParseInt(fields[ndxFourth]);
        }

        // no valid day
        if (dd <= 0) return null;

        // string 3 – numlinks – not used
        ParseLong(fields[ndxFirst]);
        // string 4 – group
        ParseLong(fields[ndxSecond]);
        // string 5 – may contain group      
        var ownerUserOrGroup = ParseLong(fields[ndxThird]);
        // string 6 – may contain file size or -1 if not valid
        var someNumberAtTheEnd = ParseLong(fields[ndxFourth]);

        // detection whether the first number contains size or group
        int? ndxOwnerUser = null;
        int? ndxOwnerGroup = null;

        // A numeric third field is taken as the size, with the two words before it as owner and
        // group.
        if (ownerUserOrGroup >= 0)
        {
            // this is marked by number ending with comma
            if (fields[ndxSecond] != null && fields[ndxSecond].EndsWith(",", StringComparison.Ordinal))
            {
                // Have to split groups and users from "2755,".
                if (ndxFirst > 0)
                {
                    // first field index//2nd field index
                    ndxOwnerUser = ndxFirst - 1;
                    ndxOwnerGroup = ndxSecond - 1;
                }

                // Pretenting that it was not set!
                size = 0;
            }
            else
            {
                ndxOwnerUser = ndxFirst;
                ndxOwnerGroup = ndxSecond;
                size = ownerUserOrGroup;
            }
        }
        else if (someNumberAtTheEnd >= 0)
        {
            // this is marked by number ending with comma
            if (fields[ndxThird] != null && fields[ndxThird].EndsWith(",", StringComparison.Ordinal))
            {
                // group field with trailing comma
                ndxOwnerUser = ndxSecond - 1;
                ndxOwnerGroup = ndxThird - 1;
                size = 0;
            }
            else
            {
                // group is valid, the last number is the size
                ndxOwnerUser = ndxSecond;
                ndxOwnerGroup = ndxThird;
                size = someNumberAtTheEnd;
            }
        }
        else
        {
            // these strings are not valid, always will feed back with 0
            size = 0;
        }

        string ownerGroup = null, ownerUser = null;

        // An owner index of 4 or more means enough words were seen for both owner and group.
        if (ndxOwnerGroup.HasValue && ndxOwnerGroup.Value >= 4)
        {
            ownerUser = fields[ndxOwnerUser.Value];
            ownerGroup = fields[ndxOwnerGroup.Value];
        }
        else if (ndxOwnerGroup.HasValue && ndxOwnerGroup.Value == 3)
        {
            // rare cases, where only 1 group exists, could be a nogroup, or we just set both to the same value (both are same anyway)
            var group = (ownerGroup = fields[ndxOwnerGroup.Value]);
            if (String.CompareOrdinal(group, "nogroup") == 0) ownerGroup = group;
            else ownerUser = group;
        }


        // year or time
        if (dateWord.Length == 4 && dateWord[1] == ':')
        {
            hh = ParseInt(dateWord.Substring(0, 1));
            mm = ParseInt(dateWord.Substring(2, 2));
        }
        else if (dateWord.Length == 5 && dateWord[2] == ':')
        {
            hh = ParseInt(dateWord.Substring(0, 2));
            mm = ParseInt(dateWord.Substring(3, 2));
        }
        else if (dateWord.Length >= 4)
        {
            yyyy = ParseInt(dateWord);
        }
        else
        {
            return null; // something fucked
        }

        // if year != 0 then year was returned, if 0 then time 
        if (yyyy <= 0) yyyy = DeduceYear(MM, dd);

        DateTime modified;
        try
        {
            modified = new DateTime(yyyy, MM, dd, hh, mm, 0);
        }
        catch
        {
            try
            {
                // A day that does not exist in the month, such as 31 in April, falls back to the
                // 1st before giving up.
                modified = new DateTime(yyyy, MM, 1, hh, mm, 0); // fallback to first day of month
            }
            catch
            {
                modified = DateTime.Now; // fallback #2, to today
            }
        }

        // add rest of the string to file name
        var sFile = line.Substring(index);

        // symlinks, if any
        string aVal = null;
        if (type == FtpFileType.Symlink)
        {
            // The last " -> " splits link name and target. A link without an arrow uses the whole
            // name as its target.
            index = sFile.LastIndexOf(" -> ", StringComparison.Ordinal);

            if (index > 0)
            {
                aVal = sFile.Substring(index + 4).Trim();
                sFile = sFile.Substring(0, index);
            }
            else
            {
                aVal = sFile;
            }
        }

        sFile = sFile.Trim();

        // skip empty names and the "." and ".." entries
        FtpFileInfo item;

        // Empty names and the "." and ".." entries are dropped.
        if (sFile.Length == 0 || sFile == "." || sFile == "..")
            item = null;
        else
            item = CreateFileInfo(ftp, line, FtpFileOs.Unix, sFile, size, type, modified, aVal, permissions, ownerUser, ownerGroup);

        return item;
    }

    static FtpFileInfo ParseVms(Ftp ftp, string line)
    {
        // init
        int index = 0;

        // filename
        string word = NextWord(line, ref index);
        if (word == null) return null;

        // VMS names carry a version after ';', as in "FILE.TXT;3". Without it the line is not VMS.
        int semicolon = word.IndexOf(';');

        // if not directory, at least semicolon must be present
        if (semicolon < 0)
            return null;

        FtpFileType type = FtpFileType.File;
        string fn = word.Substring(0, semicolon);

        // A ".DIR" suffix marks a directory and is removed from the name. The check is
        // case-sensitive.
        if (fn.EndsWith(".DIR", StringComparison.Ordinal))
        {
            type = FtpFileType.Directory;
            fn = fn.Substring(0, fn.Length - 4);
        }

        // size, check for *huge* files so we return 0 in this case and don't fail
        word = NextWord(line, ref index);
        if (word == null) return null;

        long fileSize = 0;
        long size;

        if ((size = ParseLong(word)) >= 0)
        {
            // A plain number is a count of 512-byte blocks, so 4 gives 2048 bytes.
            fileSize = size * 512;
        }
        else
        {
            // The "used/allocated" form takes the number after the last '/' as is, without the 512
            // multiplier.
            semicolon = word.LastIndexOf('/');
            if (semicolon > 0)
            {
                size = ParseLong(word.Substring(semicolon + 1));
                if (size > 0) fileSize = size;
            }
        }

        // special case – dir has blank size with '%' (strange but true)
        if (fileSize == 0)
        {
            // A size starting with '%' is a VMS status message. The entry is kept but marked
            // VmsError with no date.
            if (word[0] == '%')
            {
                return CreateFileInfo(ftp, line, FtpFileOs.VmsError, fn, 0, type, DateTime.Now, null);
            }
        }

        // date
        word = NextWord(line, ref index);
        if (word == null) return null;
        var sDate = word;

        int day, MM, yyyy;
        string[] parsedDate = sDate.Split('-');

        // A date that is not day-month-year still yields an entry, marked VmsError.
        if (parsedDate.Length != 3)
        {
            return CreateFileInfo(ftp, line, FtpFileOs.VmsError, fn, 0, type, DateTime.Now, null);
        }

        day = ParseInt(parsedDate[0]);
        MM = ParseMonth(parsedDate[1]);
        yyyy = ParseInt(parsedDate[2]);

        // time
        word = NextWord(line, ref index);
        if (word == null) return null;

        // The appended ":00" gives seconds when only hh:mm is sent. "12:30" becomes 12, 30, 00,
        // while "12:30:15.20" also splits on '.' for hundredths.
        string[] parsedTime = (word + ":00").Split(new char[] { ':', '.' });
        if (parsedTime.Length < 3 || parsedTime.Length > 5)
            return null;

        var hh = ParseInt(parsedTime[0]);
        var mm = ParseInt(parsedTime[1]);
        var ss = ParseInt(parsedTime[2]);

        DateTime modified;
        try
        {
            modified = new DateTime(yyyy, MM, day, hh, mm, ss);
        }
        catch
        {
            modified = DateTime.Now;
        }

        return CreateFileInfo(ftp, line, FtpFileOs.Vms, fn, fileSize, type, modified, null);
    }

    static FtpFileInfo ParseDos(Ftp ftp, string line)
    {
        int index = 0;

        string word = NextWord(line, ref index);
        if (word == null) return null;

        string[] parsedDateFields = word.Split('-');

        int day, MM, yyyy;
        if (parsedDateFields.Length != 3)
        {
            return null;
        }

        MM = ParseInt(parsedDateFields[0]);
        day = ParseInt(parsedDateFields[1]);
        yyyy = ParseInt(parsedDateFields[2]);
        // Two-digit years pivot at 50: 49 becomes 2049 and 50 becomes 1950. Four-digit years stay
        // unchanged.
        if (yyyy < 50) yyyy += 2000;
        else if (yyyy < 100) yyyy += 1900;

        // time
        word = NextWord(line, ref index);
        if (word == null) return null;

        bool am = false;
        bool pm = false;

        // Any word ending in 'M' is taken as a 12-hour time, and its last two characters are cut
        // off.
        if (word.EndsWith("M", StringComparison.Ordinal))
        {
            am = true;
            pm = word.EndsWith("PM", StringComparison.Ordinal);
            word = word.Substring(0, word.Length - 2);
        }

        string[] parsedTimeFields = (word + ":00").Split(new char[] { ':' });
        if (parsedTimeFields.Length < 3 || parsedTimeFields.Length > 4)
            return null;

        int hh = ParseInt(parsedTimeFields[0]);
        int mm = ParseInt(parsedTimeFields[1]);
        int ss = ParseInt(parsedTimeFields[2]);
        // 12 AM becomes 0. PM adds 12, so 12 PM stays 12 and 3 PM becomes 15.
        if (am)
        { if (hh == 12) hh = 0; if (pm) hh += 12; }

        // size
        word = NextWord(line, ref index);
        if (word == null) return null;

        long fileSize = ParseLong(word);
        FtpFileType type;
        // A non-numeric size, for example "<DIR>", marks a directory with size 0.
        if (fileSize < 0)
        {
            fileSize = 0;
            type = FtpFileType.Directory;
        }
        else
        {
            type = FtpFileType.File;
        }

        DateTime modified;
        try
        {
            modified = new DateTime(yyyy, MM, day, hh, mm, ss);
        }
        catch
        {
            modified = DateTime.Now;
        }

        // One separator after the size is skipped, and the remaining text, trimmed, is the name.
        string name = line.Substring(index + 1).Trim();
        return CreateFileInfo(ftp, line, FtpFileOs.Dos, name, fileSize, type, modified, null);
    }

    static FtpFileInfo ParseIbm4690(Ftp ftp, string line)
    {
        // init
        int index = 0;

        // file size
        string word = NextWord(line, ref index);
        if (word == null) return null;

        long fileSize = ParseLong(word);
        if (fileSize < 0) return null;

        FtpFileType type = FtpFileType.File;
        int day, MM, yyyy, hh, mm, ss;
        string[] parsedDateFields;
        word = NextWord(line, ref index);
        do
        {
            // Words between the size and a ten-character date are scanned. A "DIR" among them
            // marks a directory.
            if (word == "DIR") type = FtpFileType.Directory;
            word = NextWord(line, ref index);
            if (word == null) return null;

            // Only a ten-character word with three '-' parts, such as a full date, ends the scan.
            if (word.Length == 10)
            {
                parsedDateFields = word.Split('-');
                if (parsedDateFields.Length == 3)
                {
                    break;
                }
            }
        } while (true);

        // date
        do
        {
            MM = ParseInt(parsedDateFields[0]);
            day = ParseInt(parsedDateFields[1]);
            yyyy = ParseInt(parsedDateFields[2]);
            // Same two-digit year pivot at 50 as the DOS parser.
            if (yyyy < 50) yyyy += 2000;
            else if (yyyy < 100) yyyy += 1900;

            word = NextWord(line, ref index);
            if (word == null) return null;

            // time
            string[] parsedTimeFields = (word + ":00").Split(new char[] { ':' });
            if (parsedTimeFields.Length < 3 || parsedTimeFields.Length > 4)
                return null;

            hh = ParseInt(parsedTimeFields[0]);
            mm = ParseInt(parsedTimeFields[1]);
            ss = ParseInt(parsedTimeFields[2]);
        } while (false);

        DateTime modified;
        try
        {
            modified = new DateTime(yyyy, MM, day, hh, mm, ss);
        }
        catch
        {
            modified = DateTime.Now;
        }

        // names with forbidden whitespace not supported
        string name = line.Substring(index + 1).Trim();
        return CreateFileInfo(ftp, line, FtpFileOs.Ibm4690, name, fileSize, type, modified, null);
    }

    /// <summary>
    /// Parses a Transnet listing line; the dash line and the header line set the skip flag.
    /// </summary>
    static FtpFileInfo ParseTransnet(Ftp ftp, string line, out bool skip)
    {
        // skip line of dashes
        bool again = true;
        int n;
        for (n = 0; n < line.Length; n++)
        {
            // A line made only of dashes is the table rule under the header.
            if (line[n] != '-')
            {
                again = false;
                break;
            }
        }

        skip = false;
        if (again)
        {
            // skip tells Parse to stop here, so the rule line is not tried by the later parsers.
            skip = true;
            return null;
        }

        // init
        n = 0;
        string snd = NextWord(line, ref n);
        if (snd == null) return null;

        // Sender ID
        string swid = NextWord(line, ref n);
        if (swid == null) return null;

        // status
        string status = NextWord(line, ref n);
        if (status == null) return null;

        // APRF
        string aprf = NextWord(line, ref n);
        if (aprf == null) return null;

        // SNRF, used as the file name
        string name = NextWord(line, ref n);
        if (name == null) return null;

        // file size
        string sizeText = NextWord(line, ref n);
        if (sizeText == null) return null;

        // is it last column? Must be!
        string last = NextWord(line, ref n);
        // Transnet rows have exactly six words. A seventh rejects the line.
        if (last != null) return null;

        // The header row has seven words, so the column check above already returns null before
        // this test is reached.
        if (snd == "Sender" && swid == "ID" && status == "St" &&
            aprf == "APRF" && name == "SNRF" && sizeText == "Service" && last == "Ref.")
        {
            skip = true;
            return null;
        }
        long size;
        // The size must be a valid Int64, unlike ParseLong it accepts a sign.
        if (!Int64.TryParse(sizeText, out size)) return null;

        // Transnet rows carry no date, so DateTime.MinValue is used.
        return CreateFileInfo(ftp, line, FtpFileOs.Transnet, name, size, FtpFileType.File, DateTime.MinValue, null);
    }

    static FtpFileInfo ParseTandem(Ftp ftp, string line)
    {
        // init
        int cur = 0;

        // filename
        string fn = NextWord(line, ref cur);
        if (fn == null) return null;

        // code
        string code = NextWord(line, ref cur);
        if (code == null) return null;

        // EOF
        string swid = NextWord(line, ref cur);
        if (swid == null) return null;

        // last modification
        string dt = NextWord(line, ref cur);
        if (dt == null) return null;

        // modification time
        string tm = NextWord(line, ref cur);
        if (tm == null) return null;

        // The column header row is skipped.
        if (fn == "File" && code == "Code" && swid == "EOF" && dt == "Last" && tm == "Modification") return null;

        // check input
        if (dt.Length != 9 && dt.Length != 8) return null;
        // The date must be 8 or 9 characters and the time exactly 8, for example "hh:mm:ss".
        if (tm.Length != 8) return null;

        var sFile = fn;
        long fileSize = ParseLong(swid);

        // day
        string[] parsedDateFields = dt.Split('-');
        if (parsedDateFields.Length != 3)
        {
            // An unsplittable date still yields an entry dated now.
            return CreateFileInfo(ftp, line, FtpFileOs.TandemGuardian, sFile, fileSize, FtpFileType.File, DateTime.Now, null);
        }

        var day = ParseInt(parsedDateFields[0]);
        var MM = ParseMonth(parsedDateFields[1]);
        var yyyy = ParseInt(parsedDateFields[2]);
        // Same two-digit year pivot at 50 as the DOS parser.
        if (yyyy < 50) yyyy += 2000;
        else if (yyyy < 100) yyyy += 1900;

        string[] parsedTimeFields = tm.Split(':');
        if (parsedTimeFields.Length != 3)
        {
            DateTime result;

            try
            {
                result = new DateTime(yyyy, MM, day);
            }
            catch
            {
                result = DateTime.Now;
            }

            return CreateFileInfo(ftp, line, FtpFileOs.TandemGuardian, sFile, fileSize, FtpFileType.File, result, null);
        }

        var hh = ParseInt(parsedTimeFields[0]);
        var mm = ParseInt(parsedTimeFields[1]);
        var ss = ParseInt(parsedTimeFields[2]);

        DateTime modified;
        try
        {
            modified = new DateTime(yyyy, MM, day, hh, mm, ss);
        }
        catch
        {
            modified = DateTime.Now; // fallback #2, to today
        }

        return CreateFileInfo(ftp, line, FtpFileOs.TandemGuardian, sFile, fileSize, FtpFileType.File, modified, null);
    }

    /// <summary>
    /// Zos (IBM MainFrame)
    /// </summary>
    static FtpFileInfo ParseZos(Ftp ftp, string line)
    {
        // init
        int cur = 0;

        // volume
        string fn = NextWord(line, ref cur);
        if (fn == null) return null;

        // unit
        string code = NextWord(line, ref cur);
        if (code == null) return null;

        // referred date
        string referred = NextWord(line, ref cur);
        if (referred == null) return null;

        if (fn == "Volume" && code == "Unit" && referred == "Referred") return null;
        // The referred date must be ten characters, which rejects rows from other listings.
        if (referred.Length != 10) return null;

        string type = null;
        string organization = null;

        // read until no word is left, keeping the last two words
        string filename;

        // After the loop, type holds the last word, the data set name, and organization holds the
        // word before it.
        do
        {
            filename = NextWord(line, ref cur);
            if (filename == null) break;
            organization = type;
            type = filename;
        } while (true);

        // the last word is the name, the word before it must be PS, PO or PO-E
        var sFile = type;

        // Only sequential and partitioned organizations are accepted. All others reject the line.
        switch (organization)
        {
            case "PS":
            case "PO":
            case "PO-E":
                break;
            default:
                return null;
        }

        // The referred date must start with a century, which further tells z/OS rows from other
        // formats.
        if (!referred.StartsWith("20", StringComparison.Ordinal) && !referred.StartsWith("19", StringComparison.Ordinal))
            return null;
        return CreateFileInfo(ftp, line, FtpFileOs.Zos, sFile, 0, FtpFileType.File, DateTime.Now, null);
    }

    static FtpFileInfo ParseAs400(Ftp ftp, string line)
    {
        // init
        int cur = 0;

        // owner
        string fn = NextWord(line, ref cur);
        if (fn == null) return null;

        // size
        string code = NextWord(line, ref cur);
        if (code == null) return null;

        // last modification date
        string date = NextWord(line, ref cur);
        if (date == null) return null;

        // last modification time
        string dt = NextWord(line, ref cur);
        if (dt == null) return null;

        // object type, always starting with "*"
        string objectType = NextWord(line, ref cur);
        if (objectType == null) return null;

        string name = NextWord(line, ref cur);
        if (name == null) return null;

        // The date separator tells the order: '.' for DD.MM.YY, '/' for MM/DD/YY, '-' for YY-MM-DD.
        if (date.Length != 8 || dt.Length != 8 || objectType.Length == 0 || objectType[0] != '*' || name.Length == 0) return null;

        // All three separators are split on, and the separator at position 2 picks the field
        // order.
        string[] parsedDateFields = date.Split(new char[] { '.', '/', '-' });
        if (parsedDateFields.Length != 3) return null;

        int day, MM, yyyy;
        switch (date[2])
        {
            case '.':
                day = ParseInt(parsedDateFields[0]);
                MM = ParseInt(parsedDateFields[1]);
                yyyy = ParseInt(parsedDateFields[2]);
                break;
            case '/':
                MM = ParseInt(parsedDateFields[0]);
                day = ParseInt(parsedDateFields[1]);
                yyyy = ParseInt(parsedDateFields[2]);
                break;
            case '-':
                yyyy = ParseInt(parsedDateFields[0]);
                MM = ParseInt(parsedDateFields[1]);
                day = ParseInt(parsedDateFields[2]);
                break;
            default:
                return null; // unknown date format
        }

        // time
        parsedDateFields = dt.Split(new char[] { ':' });
        if (parsedDateFields.Length != 3) return null;

        var hh = ParseInt(parsedDateFields[0]);
        var mm = ParseInt(parsedDateFields[1]);
        var ss = ParseInt(parsedDateFields[2]);

        // Two-digit years pivot at 80: 79 becomes 2079 and 80 becomes 1980. A four-digit year
        // would be pushed out of range and fall back to now.
        if (yyyy < 80)
            yyyy += 2000;
        else
            yyyy += 1900;

        DateTime modified;
        try
        {
            modified = new DateTime(yyyy, MM, day, hh, mm, ss);
        }
        catch
        {
            modified = DateTime.Now;
        }

        int size = ParseInt(code);
        FtpFileType type;
        if (objectType == "*DIR")
        {
            type = FtpFileType.Directory;
            // Directory names may end in '/', which is removed.
            name = name.TrimEnd('/');
            size = 0; // always zero for dirs
        }

        else
        {
            type = FtpFileType.File;
        }

        return CreateFileInfo(ftp, line, FtpFileOs.As400, name, size, type, modified, null,
                    FtpFilePermissions.None, // owner permissions are not listed
                    fn, // owner
                    null);
    }

    static FtpFileInfo ParseUnknown(Ftp ftp, string line)
    {
        // some kind of unknown listing? Detect if this is simple file name
        // without any parameters (spaces) and without some special
        // characters usually not allowed in file names.
        IEnumerable<Char> chars = line.ToCharArray();
        HashSet<Char> charSet = new HashSet<Char>(chars);

        // A line with no space and none of these characters is taken as a bare file name with no
        // size or date.
        if (!charSet.Overlaps(new Char[] { ' ', '$', ':', '[', ']', '<', '>' }))
        {
            return CreateFileInfo(ftp, line, FtpFileOs.Unknown, line, 0, FtpFileType.File, DateTime.Now, null);
        }
        return null;
    }

    /// <summary>
    /// Validates parameters and returns new FtpFileInfo to user.
    /// </summary>
    /// <returns>FtpFileInfo object</returns>
    static FtpFileInfo CreateFileInfo(Ftp ftp, string rawLine, FtpFileOs os, string name,
                    long size, FtpFileType type, DateTime modified, string symlinkTarget)
    {
        return CreateFileInfo(ftp, rawLine, os, name, size, type, modified, symlinkTarget, FtpFilePermissions.None, null, null);
    }

    /// <summary>
    /// Validates parameters and returns new FtpFileInfo to user.
    /// </summary>
    /// <returns>FtpFileInfo object</returns>
    static FtpFileInfo CreateFileInfo(Ftp ftp, string rawLine, FtpFileOs os, string name,
                            long size, FtpFileType type, DateTime modified, string symlinkTarget,
                            FtpFilePermissions permissions, string ownerUser, string ownerGroup)
    {
        // Parsers pass -1 for unreadable sizes, and those become 0.
        if (size < 0) size = 0;
        // Every parser's empty or missing name ends here as null, so the line is skipped.
        if (String.IsNullOrEmpty(name)) return null;

        return new FtpFileInfo(ftp, rawLine, os, name, size, type, modified, symlinkTarget, permissions, ownerUser, ownerGroup);
    }

    #endregion

    public static FtpFileInfo ParseItem(Ftp ftp, string line, FtpListingCommand command) { return Parse(ftp, line, command); }

    public static FtpFileInfo Parse(Ftp ftp, string line)
    {
        return Parse(ftp, line, FtpListingCommand.List);
    }

    /// <summary>
    /// Entry point for all file and directory listing parsers.
    /// </summary>
    /// <param name="ftp">Ftp object</param>
    /// <param name="line">Current listing line</param>
    /// <param name="command">Listing command used; machine-processing listings are parsed as MLSD</param>
    /// <returns>FtpFileInfo object if valid, else NULL</returns>
    public static FtpFileInfo Parse(Ftp ftp, string line, FtpListingCommand command)
    {
        // MLSD lines are passed untrimmed, because a leading space can belong to the name after
        // the fact separator.
        if (line == null) return null;

        // MLSD
        if (command == FtpListingCommand.MachineProcessingList)
            return ParseMlsd(ftp, line);

        // normal list command
        line = line.Trim();
        // Two characters at least, so the parsers can read line[0] without a bounds check.
        if (line.Length < 2) return null;

        FtpFileInfo info;

        // Order matters. The stricter formats come first, and ParseUnknown must stay last, since
        // it accepts almost any single word.
        info = ParseEplf(ftp, line);
        if (info != null)
            return info;
        info = ParseUnix(ftp, line);
        if (info != null)
            return info;
        info = ParseVms(ftp, line);
        if (info != null)
            return info;
        info = ParseDos(ftp, line);
        if (info != null)
            return info;
        info = ParseIbm4690(ftp, line);
        if (info != null)
            return info;
        info = ParseZos(ftp, line);
        if (info != null)
            return info;
        info = ParseTandem(ftp, line);
        if (info != null)
            return info;

        bool check;

        info = ParseTransnet(ftp, line, out check);
        if (info != null)
            return info;
        // A Transnet header or rule line is skipped without trying the AS/400 and plain-name
        // parsers.
        if (check)
            return null;

        info = ParseAs400(ftp, line);
        if (info != null)
            return info;

        info = ParseUnknown(ftp, line);
        if (info != null)
            return info;

        return null;
    }
}
