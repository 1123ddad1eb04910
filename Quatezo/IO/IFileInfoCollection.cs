namespace Quatezo.IO;

using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>Represents the interface of a generic file information collection.</summary>
public interface IFileInfoCollection : IList<IFileInfo>
{
    /// <summary>Gets the number of elements in the collection without files filtered out.</summary>
    int UnfilteredCount { get; }

    /// <summary>Sorts all of the collection.</summary>
    void Sort();

    /// <summary>Sorts all of the collection using <see cref="IComparer" /> given as a parameter.</summary>
    /// <param name="comparer">IComparer object to use when comparing elements.</param>
    void Sort( IComparer comparer );

    /// <summary>Sorts the elements in a range of elements in the collection using the specified comparer.</summary>
    /// <param name="index">ZERO based first index of the elements in the collection to sort.</param>
    /// <param name="count">Number of elements in the range to sort.</param>
    /// <param name="comparer">IComparer object to use when comparing elements.</param>
    void Sort( int index, int count, IComparer comparer );

    /// <summary>Copies the elements in the collection to a new IFileInfo array.</summary>
    /// <returns>A IFileInfo array containing copies of the elements of the collection.</returns>
    IFileInfo[] ToArray();

    /// <summary>Returns files matching the given search pattern.</summary>
    /// <param name="regExp">The search pattern to be used.</param>
    /// <returns>An array of the names of the files matching the search pattern.</returns>
    string[] Filter( Regex regExp );

    /// <summary>Returns files matching the given search pattern.</summary>
    /// <param name="searchPattern">The search pattern (wildmask) to be used.</param>
    /// <param name="caseSensitive">Indicates whether the filtering should be case sensitive or not.</param>
    /// <returns>An array of the names of the files matching the search pattern.</returns>
    string[] Filter( string searchPattern, bool caseSensitive );

    /// <summary>Returns files matching the given search pattern.</summary>
    /// <param name="searchPattern">The search pattern (wildmask) to be used. Case sensitivity is determined by the isCaseSensitive property of the collection.</param>
    /// <returns>An array of the names of the files matching the search pattern.</returns>
    string[] Filter( string searchPattern );
}
