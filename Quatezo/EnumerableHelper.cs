using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Typed views of the untyped enumerators of ArrayList-based collections.
/// </summary>
internal static class EnumerableHelper
{
	/// <summary>
	/// Casts each item as it is read, so a change to the collection fails the way the underlying
	/// enumerator does.
	/// </summary>
	public static IEnumerator<T> As<T>(IEnumerator enumerator)
	{
		while (enumerator.MoveNext())
			yield return (T) enumerator.Current;
	}
}
