namespace Quatezo.IO;

using System;
using Quatezo;

/// <summary>Matches files whose date values are between a start time and end time.</summary>
public class TimeSearchCondition : SearchCondition
{
    /// <summary>
    /// Defaults to LastWrite in the constructors that omit it, and the file type defaults to Any.
    /// </summary>
    private readonly SearchConditionFileTimeTypes _applicableDateTimes;
    private readonly DateTime _to;
    private readonly DateTime _from;

    /// <summary>Initializes a new instance of the TimeSearchCondition class.</summary>
    /// <param name="from">A <see cref="DateTime" /> that represents start time used for comparing.</param>
    /// <param name="to">A <see cref="DateTime" /> that represents end time used for comparing.</param>
    public TimeSearchCondition( DateTime from, DateTime to )
        : this( from, to, SearchConditionFileTimeTypes.LastWrite, SearchConditionFileTypes.Any )
    {
    }

    /// <summary>Initializes a new instance of the TimeSearchCondition class.</summary>
    /// <param name="from">A <see cref="DateTime" /> that represents start time used for comparing.</param>
    /// <param name="to">A <see cref="DateTime" /> that represents end time used for comparing.</param>
    /// <param name="applicableDateTimes">
    /// One or more (logically combined) <see cref="SearchConditionFileTimeTypes" /> which
    /// indicates that files with which datetime properties will be matched.
    /// </param>
    public TimeSearchCondition( DateTime from, DateTime to, SearchConditionFileTimeTypes applicableDateTimes )
        : this( from, to, applicableDateTimes, SearchConditionFileTypes.Any )
    {
    }

    /// <summary>Initializes a new instance of the TimeSearchCondition class.</summary>
    /// <param name="from">A <see cref="DateTime" /> that represents start time used for comparing.</param>
    /// <param name="to">A <see cref="DateTime" /> that represents end time used for comparing.</param>
    /// <param name="fileTypes">
    /// One or more (logically combined) <see cref="SearchConditionFileTypes" /> which
    /// indicates that which type of files will be matched.
    /// </param>
    public TimeSearchCondition( DateTime from, DateTime to, SearchConditionFileTypes fileTypes )
        : this( from, to, SearchConditionFileTimeTypes.LastWrite, fileTypes )
    {
    }

    /// <summary>Initializes a new instance of the TimeSearchCondition class.</summary>
    /// <param name="from">A <see cref="DateTime" /> that represents start time used for comparing.</param>
    /// <param name="to">A <see cref="DateTime" /> that represents end time used for comparing.</param>
    /// <param name="applicableDateTimes">
    /// One or more (logically combined) <see cref="SearchConditionFileTimeTypes" /> which
    /// indicates that files with which datetime properties will be matched.
    /// </param>
    /// <param name="fileTypes">
    /// One or more (logically combined) <see cref="SearchConditionFileTypes" /> which
    /// indicates that which type of files will be matched.
    /// </param>
    public TimeSearchCondition( DateTime from, DateTime to, SearchConditionFileTimeTypes applicableDateTimes, SearchConditionFileTypes fileTypes )
        : base( fileTypes )
    {
        _from = from;
        _to = to;
        _applicableDateTimes = applicableDateTimes;
    }

    /// <summary>Gets which file time attributes should match.</summary>
    public SearchConditionFileTimeTypes SearchConditionFileTimeTypes => _applicableDateTimes;

    /// <summary>Gets the end time used for comparing.</summary>
    public DateTime To => _to;

    /// <summary>Gets the start time used for comparing.</summary>
    public DateTime From => _from;

    /// <summary>Returns whether the specified IFileInfo matches the search condition.</summary>
    /// <param name="file">IFileInfo object to match.</param>
    /// <returns>True if file matches the search condition, otherwise false.</returns>
    public override bool Matches( IFileInfo file )
    {
        if ( file == null ) throw new ArgumentNullException( "file" );
        // Every flag set in the time types must match, so combining Creation and LastWrite
        // requires both dates to fall inside the range, not either one.
        if ( ( SearchConditionFileTimeTypes & SearchConditionFileTimeTypes.Creation ) != 0 )
        {
            // Both ends are inclusive: a file time equal to From or To still matches. If From is
            // later than To, no flagged time can pass and every file is rejected.
            if ( DateTime.Compare( file.CreationTime, _from ) < 0 || DateTime.Compare( file.CreationTime, _to ) > 0 )
                return false;
        }

        // DateTime.Compare looks only at ticks and ignores Kind, so From and To should use the
        // same Kind as the file times or the range shifts by the UTC offset.
        if ( ( SearchConditionFileTimeTypes & SearchConditionFileTimeTypes.LastAccess ) != 0 )
        {
            if ( DateTime.Compare( file.LastAccessTime, _from ) < 0 || DateTime.Compare( file.LastAccessTime, _to ) > 0 )
                return false;
        }

        if ( ( SearchConditionFileTimeTypes & SearchConditionFileTimeTypes.LastWrite ) != 0 )
        {
            if ( DateTime.Compare( file.LastWriteTime, _from ) < 0 || DateTime.Compare( file.LastWriteTime, _to ) > 0 )
                return false;
        }

        // When no time flag is set, every file matches; the file type filter is handled by the
        // base class, not here.
        return true;
    }
}
