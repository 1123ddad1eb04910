using System;
using System.IO;
using System.Collections.Generic;

namespace Quatezo.IO
{
	/// <summary>
	/// Defines the abstract file system search condition.
	/// </summary>
	/// <remarks>
	/// Search conditions can not be shared between the searches running simultaneously.
	/// </remarks>
	public abstract class SearchCondition
	{
		/// <summary>
		/// Bit mask over SearchConditionFileTypes. Any (255) covers File (1), Directory (2) and
		/// Symlink (4). None (0) puts the condition out of scope for every request.
		/// </summary>
		SearchConditionFileTypes fileTypes;

		/// <summary>
		/// Determines whether the search condition matches the specified file.
		/// </summary>
		/// <param name="file">The file information object.</param>
		/// <returns><b>true</b> if the search condition is matched by the file, <b>false</b> if not.</returns>
		public abstract bool Matches(IFileInfo file);

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchCondition"/> base class.
		/// </summary>
		/// <param name="fileTypes">The types of files that the condition can match.</param>
		protected SearchCondition(SearchConditionFileTypes fileTypes)
		{
			this.fileTypes = fileTypes;
		}

		/// <summary>
		/// Returns a <see cref="String" /> that represents the current <see cref="Object" />.
		/// </summary>
		/// <returns>A <see cref="String" /> that represents the current <see cref="Object" />.</returns>
		public override string ToString()
		{
			// SearchConditionFileTypes is a Flags enum, so a combination such as File | Directory
			// prints as its name, FileOrDirectory.
			return "SearchCondition, FileType: " + this.fileTypes;
		}

		/// <summary>
		/// Flattens a mixed argument list into conditions. Nested arrays are expanded recursively,
		/// strings become name conditions, FileAttributes values become attribute conditions, and
		/// conditions are kept as they are. Null or empty input gives an empty array.
		/// </summary>
		internal static SearchCondition[] ToSearchConditions(params object[] conditions)
		{
			if (conditions == null || conditions.Length == 0)
				return new SearchCondition[0];

			// A SearchCondition[] passed directly is returned without copying, so later changes to
			// that array are seen by the condition that keeps it.
			if (conditions.GetType() == typeof(SearchCondition[]))
				return (SearchCondition[])conditions;

			var result = new List<SearchCondition>();
			foreach (object item in conditions)
			{
				var array = item as Array;
				if (array != null)
				{
					var sca = array as SearchCondition[];
					if (sca != null)
					{
						result.AddRange(sca);
						continue;
					}

					// Each element goes back through the single-item path, so arrays of strings,
					// attributes or further arrays are flattened at any depth.
					foreach (var item0 in array)
						result.AddRange(ToSearchConditions(item0));

					continue;
				}

				var str = item as string;
				if (str != null)
				{
					// Only trailing white space is removed. A blank or empty string is dropped
					// without error, which lowers the count that AndSearchCondition checks.
					string s = str.TrimEnd();
					if (s.Length != 0)
						result.Add(new NameSearchCondition(s));
					continue;
				}

				if (item is FileAttributes)
				{
					result.Add(new AttributeSearchCondition((FileAttributes)item));
					continue;
				}

				var sc = item as SearchCondition;
				if (sc != null)
				{
					result.Add(sc);
					continue;
				}

				// A null element also ends up here, because it passes none of the type tests
				// above.
				throw new ArgumentException("Unrecognized search condition type in the conditions parameter array.", "conditions");
			}

			return result.ToArray();
		}

		internal static SearchCondition[] ConversionParametersToConditions(params object[] conditions) => ToSearchConditions(conditions);
		/// <summary>
		/// Determines whether the search condition matches the specified file.
		/// </summary>
		/// <param name="file">The file information object.</param>
		/// <param name="fileTypes">The kinds of files to consider for a match.</param>
		/// <returns>
		/// <see cref="SearchConditionResult.Yes"/> if the search condition matches
		/// the file, <see cref="SearchConditionResult.OutOfScope"/> if the <paramref name="fileTypes"/>
		/// parameter specifies file types that are outside the scope of the condition, and
		/// <see cref="SearchConditionResult.No"/> if the condition does not match the file.
		/// </returns>
		public virtual SearchConditionResult Matches(IFileInfo file, SearchConditionFileTypes fileTypes)
		{
			// Only the masks are compared here. A File condition (1) asked about Directory (2)
			// gives OutOfScope, and a None mask on either side always does.
			if ((this.fileTypes & fileTypes) == 0)
				return SearchConditionResult.OutOfScope;

			if (!Matches(file))
				return SearchConditionResult.No;

			return SearchConditionResult.Yes;
		}

		/// <summary>
		/// Considers the current search condition as a context for the <paramref name="file"/>.
		/// Determines whether the file is of a file type that is within the scope of the condition.
		/// </summary>
		/// <param name="file">The file information object.</param>
		/// <returns><b>true</b> if the condition can further consider matching the file; <b>false</b> if the condition definitely has an opinion for the file.</returns>
		protected virtual bool MatchesFileType(IFileInfo file)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			// IsFile is tested first, so an item reporting several kinds counts as the first one.
			// An item reporting no kind is never in scope.
			if (file.IsFile)
				return (fileTypes & SearchConditionFileTypes.File) == SearchConditionFileTypes.File;

			else if (file.IsDirectory)
				return (fileTypes & SearchConditionFileTypes.Directory) == SearchConditionFileTypes.Directory;

			else if (file.IsSymlink)
				return (fileTypes & SearchConditionFileTypes.Symlink) == SearchConditionFileTypes.Symlink;

			else
				return false;
		}

		/// <summary>
		/// Evaluates the <see cref="SearchCondition.Matches(IFileInfo)">Matches(item)</see> method for each condition in the conditions array.
		/// </summary>
		/// <param name="file">The file information object.</param>
		/// <param name="conditions">The conditions array.</param>
		/// <returns>
		/// <b>true</b> if every condition is matched by the file, or if none of the conditions represents
		/// the type of file matching any of them. <b>false</b> if at least one condition is not matched.
		/// </returns>
		public static bool MatchesAllConditions(IFileInfo file, SearchCondition[] conditions)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			if (conditions == null)
				throw new ArgumentNullException("conditions");

			// A condition whose scope excludes the file's kind is skipped and neither blocks nor
			// allows the file. An empty array therefore returns true.
			foreach (SearchCondition item in conditions)
				if (item.MatchesFileType(file) && !item.Matches(file))
					return false;

			return true;
		}

		/// <summary>
		/// Determines whether the file is matched by all search conditions.
		/// </summary>
		/// <param name="file">The file information object.</param>
		/// <param name="conditions">The conditions.</param>
		/// <param name="fileTypes">The kinds of files to consider for a match.</param>
		/// <returns><see cref="SearchConditionResult.Yes"/> only if the file is matched by all search conditions,
		/// <see cref="SearchConditionResult.OutOfScope"/> if none of the conditions is able to evaluate the
		/// specified kind of the file, and <see cref="SearchConditionResult.No"/> as soon as it finds
		/// a condition that does not match the file, or if none of the conditions is able to evaluate
		/// the kind of the file and the <paramref name="fileTypes"/> argument is <see cref="SearchConditionFileTypes.None"/>.
		/// </returns>
		public static SearchConditionResult MatchesAllConditions(IFileInfo file, SearchCondition[] conditions, SearchConditionFileTypes fileTypes)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			if (conditions == null)
				throw new ArgumentNullException("conditions");

			// The result starts as OutOfScope and becomes Yes after any match. The first No
			// returns at once, without evaluating the rest. For example, OutOfScope, Yes,
			// OutOfScope gives Yes, and an empty array gives OutOfScope.
			SearchConditionResult result = SearchConditionResult.OutOfScope;
			foreach (SearchCondition item in conditions)
				switch (item.Matches(file, fileTypes))
				{
					case SearchConditionResult.OutOfScope:
						break;

					case SearchConditionResult.Yes:
						result = SearchConditionResult.Yes;
						break;

					case SearchConditionResult.No:
						return SearchConditionResult.No;
				}
			
			return result;
		}

		/// <summary>
		/// Determines whether the file is matched by any of the search conditions.
		/// </summary>
		/// <param name="file">The file information object.</param>
		/// <param name="conditions">The conditions array.</param>
		/// <returns>
		/// <b>false</b> if every condition in the <paramref name="conditions"/> array represents the type of file
		/// that is out of the scope of the condition, or if one of the condition is matched by the file.
		/// <b>true</b> if none of the conditions is matched by the file, but there is at least one condition
		/// representing the type of file matching the condition condition.
		/// </returns>
		public static bool MatchesOneCondition(IFileInfo file, SearchCondition[] conditions)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			if (conditions == null)
				throw new ArgumentNullException("conditions");

			// Set once any condition covers the file's kind. When none does, including when the
			// array is empty, the method returns true, so such files pass.
			bool matching = false;
			foreach (SearchCondition condition in conditions)
			{
				if (condition.MatchesFileType(file))
				{
					matching = true;
					if (condition.Matches(file))
						return true;
				}
			}
		
			return !matching;
		}

		/// <summary>
		/// Determines whether the file is matched by any of the search conditions.
		/// </summary>
		/// <param name="file">The file information object.</param>
		/// <param name="conditions">The conditions to match.</param>
		/// <param name="fileTypes">The kinds of files to consider for a match.</param>
		/// <returns>
		/// <see cref="SearchConditionResult.Yes"/> as soon as a condition that is matched by the file is found.
		/// <see cref="SearchConditionResult.OutOfScope"/> if none of the conditions is able to evaluate the
		/// specified kind of the file, and <see cref="SearchConditionResult.No"/> if none of the conditions
		/// is matched by the file.
		/// </returns>
		public static SearchConditionResult MatchesOneCondition(IFileInfo file, SearchCondition[] conditions, SearchConditionFileTypes fileTypes)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			if (conditions == null)
				throw new ArgumentNullException("conditions");

			// This mirrors the AND case. The first Yes returns at once and any No is remembered.
			// If every condition is out of scope, or the array is empty, the result is OutOfScope.
			SearchConditionResult result = SearchConditionResult.OutOfScope;
			foreach (SearchCondition item in conditions)
				switch (item.Matches(file, fileTypes))
				{
					case SearchConditionResult.No:
						result = SearchConditionResult.No;
						break;

					case SearchConditionResult.Yes:
						return SearchConditionResult.Yes;
				}

			return result;
		}

		/// <summary>
		/// Specifies the types of files that the condition can match.
		/// </summary>
		/// <remarks>
		/// By default, the <see cref="SearchConditionFileTypes.Any">SearchConditionFileTypes.Any</see> value is used,
		/// which means that the condition should decide which files to match on the matching stage.
		/// </remarks>
		public virtual SearchConditionFileTypes FileTypes
		{
			get { return fileTypes; }
			// The base only stores the mask. AndSearchCondition overrides this to push the value
			// down to its children.
			set { fileTypes = value; }
		}
		
		/// <summary>
		/// Combines the search conditions into an AND condition with the unlimited number of operands.
		/// </summary>
		/// <param name="searchConditions">The search conditions.</param>
		/// <returns>The compound condition.</returns>
		public static SearchCondition And(params SearchCondition[] searchConditions)
		{
			// The constructor throws ArgumentOutOfRangeException when fewer than two conditions
			// are given.
			return new AndSearchCondition(searchConditions);
		}

		/// <summary>
		/// Combines the search conditions into an OR condition with the unlimited number of operands.
		/// </summary>
		/// <param name="searchConditions">The search conditions.</param>
		/// <returns>The compound condition.</returns>
		public static SearchCondition Or(params SearchCondition[] searchConditions)
		{
			return new OrSearchCondition(searchConditions);
		}

		/// <summary>
		/// Creates an instance of the <see cref="AndSearchCondition"/> class from the two search condition objects.
		/// </summary>
		/// <param name="a">The left operand of type <see cref="SearchCondition"/></param>
		/// <param name="b">The right operand of type <see cref="SearchCondition"/></param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition operator + (SearchCondition a, SearchCondition b)
		{
			return new AndSearchCondition(a, b);
		}

		/// <summary>
		/// Creates an instance of the <see cref="AndSearchCondition"/> class from the two search condition objects.
		/// </summary>
		/// <param name="a">The left operand of type <see cref="SearchCondition"/></param>
		/// <param name="b">The right operand of type <see cref="SearchCondition"/></param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition operator & (SearchCondition a, SearchCondition b)
		{
			return new AndSearchCondition(a, b);
		}

		/// <summary>
		/// Creates an instance of the <see cref="OrSearchCondition"/> class from the two search condition objects.
		/// </summary>
		/// <param name="a">The left operand of type <see cref="SearchCondition"/></param>
		/// <param name="b">The right operand of type <see cref="SearchCondition"/></param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition operator | (SearchCondition a, SearchCondition b)
		{
			return new OrSearchCondition(a, b);
		}

		/// <summary>
		/// Subtracts the second search condition object from the first, returning in the result an AND search condition object.
		/// </summary>
		/// <param name="a">The left operand of type <see cref="SearchCondition"/></param>
		/// <param name="b">The right operand of type <see cref="SearchCondition"/></param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition operator - (SearchCondition a, SearchCondition b)
		{
			// a - b reads as "a and not b", for example all files matching a mask except those
			// with a given attribute.
			return new AndSearchCondition(a, new NotSearchCondition(b));
		}

		/// <summary>
		/// Inverts the specified search condition object.
		/// </summary>
		/// <param name="a">The a search condition object.</param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition operator !(SearchCondition a)
		{
			return new NotSearchCondition(a);
		}
		
		/// <summary>
		/// Returns a search condition that includes the files modified before the specified date and time.
		/// </summary>
		/// <param name="before">The search condition object.</param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition ModifiedBefore(DateTime before)
		{
			// Subtracting one millisecond turns the inclusive upper bound into a strict one:
			// before 12:00:00.000 gives an end of 11:59:59.999. Passing DateTime.MinValue makes
			// AddMilliseconds throw ArgumentOutOfRangeException.
			return new TimeSearchCondition(DateTime.MinValue, before.AddMilliseconds(-1));
		}

		/// <summary>
		/// Returns a search condition that includes the files modified after the specified date and time.
		/// </summary>
		/// <param name="after">The search condition object.</param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition ModifiedAfter(DateTime after)
		{
			// The same shift applies at the lower end: after 12:00:00.000 starts at 12:00:00.001.
			// Passing DateTime.MaxValue makes AddMilliseconds throw.
			return new TimeSearchCondition(after.AddMilliseconds(+1), DateTime.MaxValue);
		}

		/// <summary>
		/// Returns a search condition that includes the files modified between the specified dates and times (inclusive).
		/// </summary>
		/// <param name="from">The start date and time.</param>
		/// <param name="to">The end date and time.</param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition ModifiedBetween(DateTime from, DateTime to)
		{
			return new TimeSearchCondition(from, to);
		}

		/// <summary>
		/// Returns a search condition that includes the files with the specified number of bytes.
		/// </summary>
		/// <param name="size">The size.</param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition SizeEqualTo(long size)
		{
			return new SizeSearchCondition(size, size);
		}

		/// <summary>
		/// Returns a search condition that includes the files with a larger than the specified number of bytes.
		/// </summary>
		/// <param name="size">The size.</param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition SizeGreaterThan(long size)
		{
			// The exclusive bound becomes an inclusive range: SizeGreaterThan(10) covers 11
			// through long.MaxValue.
			return new SizeSearchCondition(size + 1, long.MaxValue);
		}

		/// <summary>
		/// Returns a search condition that includes the files with a smaller than the specified number of bytes.
		/// </summary>
		/// <param name="size">The size.</param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition SizeLessThan(long size)
		{
			// The exclusive bound becomes an inclusive range: SizeLessThan(10) covers 0 through 9.
			return new SizeSearchCondition(0, size - 1);
		}

		/// <summary>
		/// Returns a search condition that includes file with size between the specified sizes (inclusive).
		/// </summary>
		/// <param name="from">The start size.</param>
		/// <param name="to">The end size.</param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition SizeBetween(long from, long to)
		{
			return new SizeSearchCondition(from, to);
		}

		/// <summary>
		/// Returns a search condition that includes the files with the specified file masks.
		/// </summary>
		/// <param name="fileMasks">The file masks to match.</param>
		/// <returns>The search condition object.</returns>
		public static SearchCondition Masks(string fileMasks)
		{
			// The mask string is passed on untrimmed, unlike strings given to ToSearchConditions.
			return new NameSearchCondition(fileMasks);
		}
	}

	/// <summary>
	/// AndSearchCondition class defines a filter based on the aggregation of two or more search conditions with the AND logical operator.
	/// </summary>
	public class AndSearchCondition : SearchCondition
	{
		readonly SearchCondition[] conditions;

		/// <summary>
		/// Initializes a new instance of the <see cref="AndSearchCondition"/> class with an array of search conditions to be joined with the AND operator.
		/// </summary>
		/// <param name="conditions">The array with the aggregated search criteria.</param>
		public AndSearchCondition(params object[] conditions) : base(SearchConditionFileTypes.Any)
		{
			// Arguments are flattened first, so the two-condition minimum counts conditions after
			// expansion and after blank strings are dropped. For example, passing c and " "
			// throws.
			this.conditions = ToSearchConditions(conditions);
			if (this.conditions.Length < 2)
				throw new ArgumentOutOfRangeException("conditions", this.conditions.Length, "An AndSearchCondition requires at least two conditions.");
		}
		/// <summary>
		/// Determines whether the search condition matches the specified file.
		/// </summary>
		/// <param name="item">The file information object.</param>
		/// <returns><b>true</b> if the search condition is matched by the file, <b>false</b> if not.</returns>
		public override bool Matches(IFileInfo item)
		{
			// The request mask is the union of the children's masks, so a child returns OutOfScope
			// only when its own mask is None. Only an explicit No fails the file; a file that no
			// child has an opinion on matches.
			return SearchCondition.MatchesAllConditions(item, conditions, FileTypes) != SearchConditionResult.No;
		}

		/// <summary>
		/// Gets the constraints collection .
		/// </summary>
		public System.Collections.IEnumerable Conditions
		{
			get { return conditions; }
		}

		/// <summary>
		/// Specifies the types of files that the condition can match.
		/// </summary>
		/// <remarks>
		/// This property gets or sets the value of the <see cref="SearchCondition.FileTypes"/>
		/// property for all the conditions that this condition contains.
		/// </remarks>
		public override SearchConditionFileTypes FileTypes
		{
			get
			{
				SearchConditionFileTypes result = SearchConditionFileTypes.None;
				// Union of the child masks: a File child and a Directory child give 3.
				foreach (SearchCondition item in conditions)
					result |= item.FileTypes;
				return result;
			}
			set
			{
				// Overwrites each child's own mask, so after a set the getter returns exactly the
				// value that was set.
				foreach (SearchCondition item in conditions)
					item.FileTypes = value;
			}
		}
	}

	/// <summary>
	/// AttributeSearchCondition class defines a filter that matches files basing on their
	/// file <see cref="FileAttributes">attributes</see> with given values.
	/// </summary>
	public class AttributeSearchCondition : SearchCondition
	{
		readonly FileAttributes attributes;

		/// <summary>
		/// Initializes a new instance of the <see cref="AttributeSearchCondition"/> class
		/// with file attributes to include in the search results.
		/// </summary>
		/// <param name="attributes">
		/// A bitwise combination of the <see cref="FileAttributes"/> enumeration values.
		/// </param>
		public AttributeSearchCondition(FileAttributes attributes)
			: this(attributes, SearchConditionFileTypes.Any)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AttributeSearchCondition"/> class
		/// with file attributes to include in the search results and the <see cref="SearchConditionFileTypes">types of files</see>
		/// to take in consideration.
		/// </summary>
		/// <param name="attributes">
		/// A bitwise combination of the <see cref="FileAttributes"/> enumeration values.
		/// </param>
		/// <param name="fileType">The <see cref="SearchConditionFileTypes">types of files</see> to take in consideration.</param>
		public AttributeSearchCondition(FileAttributes attributes, SearchConditionFileTypes fileType)
			: base(fileType)
		{
			this.attributes = attributes;
		}

		/// <summary>
		/// Determines whether the search condition matches the specified file.
		/// </summary>
		/// <param name="file">The file information object.</param>
		/// <returns><b>true</b> if the search condition is matched by the file, <b>false</b> if not.</returns>
		public override bool Matches(IFileInfo file)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			// Matches when the file has any of the given bits, not all of them: Hidden | System
			// matches a file that is only Hidden. An empty attribute set never matches.
			return (file.Attributes & Attributes) != 0;
		}

		/// <summary>
		/// Gets the file attributes search condition.
		/// </summary>
		public FileAttributes Attributes
		{
			get { return attributes; }
		}
	}
}
