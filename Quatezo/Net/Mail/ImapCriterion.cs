/*
 * Builds IMAP SEARCH criteria as an immutable tree and turns it into command tokens. Leaves hold a
 * keyword with its arguments, or a bare message-ID set, while And, Or and Not nodes hold child
 * criteria. Public static factories check their input and build leaves, and Intersection, Union,
 * Not and the |, & and + operators combine them. AppendTo walks the tree depth first, writing
 * strings, formatted dates and ImapCommandPart group markers into a caller-supplied list, and
 * ToString renders that list as text. EnsureAscii walks the same tree to check that every string
 * argument survives a round trip through a given encoding.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// Represents IMAP server search criterion.
	/// </summary>
	/// <example>
	/// <code>
	/// ImapClient imap = new ImapClient();
	/// imap.Connect("mail.example", 143, SecurityMode.Explicit);
	/// imap.Authenticate("user", "password", MailClientAuthenticationMethod.Auto);
	/// imap.SelectFolder("INBOX");
	///  
	/// // search for messages that contain word Test in body
	/// ImapMessageIdSet messages = imap.Search(ImapCriterion.BodyContains("Test"));
	///  
	/// imap.Disconnect();
	/// </code>
	/// </example>
	/// <remarks>
	/// For more info about IMAP search criteria see IMAPv4 standard specification - 
	/// <see href="http://www.faqs.org/rfcs/rfc2060.html">RFC 2060</see>
	/// </remarks>
	public class ImapCriterion
	{
		/// <summary>
		/// Selects which of the two fields below is filled: And, Or and Not nodes set parameters
		/// and leave data null, while leaves set data and leave parameters null.
		/// </summary>
		private readonly ImapSearchParameterType type;
		/// <summary>
		/// Child criteria of an And, Or or Not node, in the order they were given; null on leaves.
		/// </summary>
		private readonly ImapCriterion[] parameters;

		/// <summary>
		/// Leaf tokens: data[0] is a keyword string or an ImapMessageIdSet, followed by any
		/// arguments (strings, DateTime, long or a message set).
		/// </summary>
		private readonly object[] data;

		public ImapSearchParameterType Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>
		/// Leaves report zero because their parameters field is null.
		/// </summary>
		public int ChildCount
		{
			get
			{
				if (parameters != null)
				{
					return parameters.Length;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Reads parameters directly, so on a leaf any index throws because the array is null.
		/// </summary>
		public ImapCriterion this[int index]
		{
			get
			{
				return parameters[index];
			}
		}

		/// <summary>
		/// Null for combinators. A leaf built by MessageSet without UID holds the set itself in
		/// data[0], so its name is reported as "NUMBER".
		/// </summary>
		public string Name
		{
			get
			{
				if (type != ImapSearchParameterType.Leaf)
				{
					return null;
				}

				string keyword = data[0] as string;
				if (keyword == null)
				{
					return "NUMBER";
				}

				return keyword;
			}
		}

		/// <summary>
		/// For a bare message set this is the set, for keyword-only leaves such as "SEEN" it is
		/// null, and for HEADER it is a name-and-term pair. Otherwise it is the first argument: the
		/// DateTime of an "ON" leaf, the long of "LARGER" or the set of a "UID" leaf.
		/// </summary>
		public object Value
		{
			get
			{
				if (type != ImapSearchParameterType.Leaf)
				{
					return null;
				}

				// message identifier set
				if (data[0] is ImapMessageIdSet)
				{
					return data[0];
				}

				if (data.Length == 1)
				{
					return null;
				}

				if (this.Name == "HEADER")
				{
					return new string[]{ (string)data[1], (string)data[2] };
				}

				return data[1];
			}
		}

		/// <summary>
		/// Used only by Intersection, Union and Not; the params array is stored as given.
		/// </summary>
		private ImapCriterion(ImapSearchParameterType type, params ImapCriterion[] parameters)
		{
			this.type = type;
			this.parameters = parameters;
		}

		private ImapCriterion(params object[] data)
		{
			this.type = ImapSearchParameterType.Leaf;
			this.data = data;
		}

		/// <summary>
		/// The params array built by the call becomes the leaf's data, so Leaf("SINCE", d) stores {
		/// "SINCE", d }.
		/// </summary>
		private static ImapCriterion Leaf(params object[] data)
		{
			return new ImapCriterion(data);
		}

		/// <summary>
		/// Returns false at the first string in any leaf that does not survive encoding then
		/// decoding with encoding. Combinators recurse and stop at the first failing child. Dates,
		/// numbers and message sets are not checked. containsNonAscii is passed by ref through the
		/// whole recursion, so every leaf sees the same flag. While it is true, each string is
		/// scanned, and the flag is cleared at the first character above 127.
		/// </summary>
		internal bool EnsureAscii(Encoding encoding, ref bool containsNonAscii)
		{
			switch (type)
			{
				case (ImapSearchParameterType.And):
				case (ImapSearchParameterType.Or):
				case (ImapSearchParameterType.Not):
					for (int i = 0; i < parameters.Length; i++)
					{
						if (!parameters[i].EnsureAscii(encoding, ref containsNonAscii))
						{
							return false;
						}
					}
					return true;
				case (ImapSearchParameterType.Leaf):
					for (int i = 0; i < data.Length; i++)
					{
						string text = data[i] as string;
						if (text != null)
						{
							if (containsNonAscii)
							{
								for (int j = 0; j < text.Length; j++)
								{
									char ch = text[j];
									if (ch > 127)
									{
										containsNonAscii = false;
										break;
									}
								}
							}
							// A character the encoding cannot represent comes back altered after
							// the round trip; ASCII turns "é" into "?", for example, so text and
							// value2 differ.
							byte[] asciiRepresentation = encoding.GetBytes(text);
							string value2 = encoding.GetString(asciiRepresentation, 0, asciiRepresentation.Length);
							if (text != value2)
							{
								return false;
							}
						}
					}
					return true;
				default:
					// Reached only for a type value other than the four handled.
					throw new Exception("Invalid use of method.");
			}
		}

		/// <summary>
		/// Writes tokens in prefix order. An And writes its children back to back, because IMAP
		/// treats consecutive search keys as all required. The argument-count checks hold for trees
		/// built by the factories, since Intersection and Union collapse a single child into the
		/// child itself.
		/// </summary>
		internal void AppendTo(IList commandString, bool enableSearchOptimization)
		{
			switch (type)
			{
				case (ImapSearchParameterType.And):
					if (parameters.Length < 2)
					{
						throw new Exception("Invalid count of arguments.");
					}
					for (int i = 0; i < parameters.Length; i++)
					{
						parameters[i].AppendTo(commandString, enableSearchOptimization);
					}
					return;
				case (ImapSearchParameterType.Or):
					if (parameters.Length < 2)
					{
						throw new Exception("Invalid count of arguments.");
					}
					// IMAP OR takes exactly two keys, so an Or with more children is split into a
					// balanced tree of binary ORs.
					AppendOrToCommandString(commandString, enableSearchOptimization, 0, parameters.Length);
					return;
				case (ImapSearchParameterType.Not):
					if (parameters.Length != 1)
					{
						throw new Exception("Invalid count of arguments.");
					}
					// A one-token leaf such as "SEEN" needs no grouping and gives NOT SEEN.
					// Anything longer, such as SUBJECT plus a term or a nested combinator, is
					// wrapped between Begin and End markers.
					if (parameters[0].Type == ImapSearchParameterType.Leaf && 
						parameters[0].data.Length == 1)
					{
						commandString.Add("NOT");
						parameters[0].AppendTo(commandString, enableSearchOptimization);
					}
					else
					{
						commandString.Add("NOT");
						commandString.Add(ImapCommandPart.Begin);
							parameters[0].AppendTo(commandString, enableSearchOptimization);
						commandString.Add(ImapCommandPart.End);
					}
					return;
				case (ImapSearchParameterType.Leaf):
					// With optimization on, FROM, TO, CC and BCC are sent as HEADER plus the same
					// field name. The break then skips the generic loop below.
					if (enableSearchOptimization)
					{
						string keyword = data[0] as string;
						if (keyword != null)
						{
							if (keyword == "FROM" || keyword == "TO" || 
								keyword == "CC" || keyword == "BCC")
							{
								commandString.Add("HEADER");
								commandString.Add(keyword);
								commandString.Add(data[1]);
								break;
							}
						}
					}
					// Dates go through FormatDate, and group markers are added as objects so
					// ToString can tell them from text. Everything else is stringified, including
					// long sizes and message sets, and only genuine strings reach the quoting step
					// in ToString.
					for (int i = 0; i < data.Length; i++)
					{
						object cd = data[i];
						if (cd is DateTime)
						{
							commandString.Add(FormatDate((DateTime)cd));
						}
						else if (cd is ImapCommandPart)
						{
							commandString.Add(cd);
						}
						else
						{
							commandString.Add(cd.ToString());
						}
					}
					break;
				default:
					throw new Exception("Invalid use of method.");
			}
		}

		/// <summary>
		/// Covers parameters[from] up to, but not including, parameters[to]. With five children
		/// a..e, middle is 2: the left half gives OR (a) (b). The right half [2,5) splits at 3 into
		/// c and OR (d) (e), giving OR (OR (a) (b)) (OR (c) (OR (d) (e))).
		/// </summary>
		private void AppendOrToCommandString(IList commandString,
			bool enableSearchOptimization, int from, int to)
		{
			int n = to - from;
			if (n <= 0)
			{
				throw new Exception("Invalid use of method.");
			}
			else if (n == 1)
			{
				parameters[from].AppendTo(commandString, enableSearchOptimization);
			}
			else if (n == 2)
			{
				commandString.Add("OR");

				commandString.Add(ImapCommandPart.Begin);
					parameters[from].AppendTo(commandString, enableSearchOptimization);
				commandString.Add(ImapCommandPart.End);

				commandString.Add(ImapCommandPart.Begin);
					parameters[from+1].AppendTo(commandString, enableSearchOptimization);
				commandString.Add(ImapCommandPart.End);
			}
			else
			{
				int middle = (from+to)/2;

				commandString.Add("OR");

				commandString.Add(ImapCommandPart.Begin);
					AppendOrToCommandString(commandString, enableSearchOptimization, from, middle);
				commandString.Add(ImapCommandPart.End);

				commandString.Add(ImapCommandPart.Begin);
					AppendOrToCommandString(commandString, enableSearchOptimization, middle, to);
				commandString.Add(ImapCommandPart.End);
			}
		}

		/// <summary>
		/// Returns string that can be used in search command sent to IMAP server.
		/// </summary>
		public override string ToString()
		{
			// Optimization is off here, so FROM, TO, CC and BCC keep their own keywords in the
			// text.
			ArrayList buffer = new ArrayList();
			AppendTo(buffer, false);

			StringBuilder resutlBuffer = new StringBuilder();
			for (int i = 0; i < buffer.Count; i++)
			{
				if (i > 0)
				{
					// A space separates tokens, except directly after a Begin marker and directly
					// before an End marker, so group contents sit against their markers.
					if (buffer[i-1] != ImapCommandPart.Begin && buffer[i] != ImapCommandPart.End)
					{
						resutlBuffer.Append(' ');
					}
				}
				string strPart = buffer[i] as string;
				if (strPart != null)
				{
					// Only string tokens, keywords included, go through ImapUtils.Quote; markers
					// and other objects are appended through their own ToString.
					resutlBuffer.Append(ImapUtils.Quote(strPart));	
				}
				else
				{
					resutlBuffer.Append(buffer[i]);
				}
			}
			return resutlBuffer.ToString();
		}

		/// <summary>
		/// A null array throws. Null entries are dropped, and a copy is made only when at least one
		/// is present. If nothing remains, it throws. For example, (a, null) becomes [a], which
		/// Intersection and Union then return as a itself.
		/// </summary>
		private static ImapCriterion[] CheckParameters(ImapCriterion[] parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			if (Array.IndexOf(parameters, null, 0, parameters.Length) >= 0)
			{
				ArrayList realParameters = new ArrayList();
				foreach (ImapCriterion i in parameters)
				{
					if (i != null)
					{
						realParameters.Add(i);
					}
				}
				parameters = (ImapCriterion[])realParameters.ToArray(typeof(ImapCriterion));
			}

			if (parameters.Length == 0)
			{
				throw new ArgumentException("At least one search parameter must be specified.", "parameters");
			}

			return parameters;
		}

		/// <summary>
		/// Through CheckParameters, a | null yields a, and null | null throws ArgumentException.
		/// </summary>
		public static ImapCriterion operator |(ImapCriterion a, ImapCriterion b)
		{
			return Union(a, b);
		}

		public static ImapCriterion operator &(ImapCriterion a, ImapCriterion b)
		{
			return Intersection(a, b);
		}

		/// <summary>
		/// Same as &amp;: IMAP has only intersection and union for combining keys.
		/// </summary>
		public static ImapCriterion operator +(ImapCriterion a, ImapCriterion b)
		{
			return Intersection(a, b);
		}

		/// <summary>
		/// Nested And nodes are not flattened: (a &amp; b) &amp; c stays And(And(a, b), c), which
		/// AppendTo writes as the same flat token sequence anyway.
		/// </summary>
		internal static ImapCriterion Intersection(params ImapCriterion[] parameters)
		{
			parameters = CheckParameters(parameters);
			if (parameters.Length == 1)
			{
				return parameters[0];
			}
			return new ImapCriterion(ImapSearchParameterType.And, parameters);
		}

		internal static ImapCriterion Union(params ImapCriterion[] parameters)
		{
			parameters = CheckParameters(parameters);
			if (parameters.Length == 1)
			{
				return parameters[0];
			}
			return new ImapCriterion(ImapSearchParameterType.Or, parameters);
		}

		/// <summary>
		/// No simplification is done, so Not(Not(x)) stays two nested nodes.
		/// </summary>
		internal static ImapCriterion Not(ImapCriterion parameter)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException("parameter");
			}
			return new ImapCriterion(ImapSearchParameterType.Not, parameter);
		}

		/// <summary>
		/// Gives IMAP's day-month-year form: a two-digit day, the English month abbreviation from
		/// the table regardless of culture, and a four-digit year. The time of day and
		/// DateTime.Kind are ignored.
		/// </summary>
		private static string FormatDate(DateTime value)
		{
			string monthStr = shortMonthNames[value.Month-1];
			return string.Format(CultureInfo.InvariantCulture,
				"{0:00}-{1}-{2:0000}", value.Day, monthStr, value.Year);
		}

		private static readonly string[] shortMonthNames = {
			"Jan", "Feb", "Mar", "Apr", "May", "Jun","Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

		/// <summary>
		/// Years before 1970 are rejected, and only the date part reaches the command.
		/// </summary>
		public static ImapCriterion ArrivedOn(DateTime on)
		{
			if (on.Year < 1970)
			{
				throw new ArgumentOutOfRangeException("on", on, "Argument is out of range of valid values.");
			}
			return Leaf("ON", on);
		}

		/// <summary>
		/// Both bounds are cut to whole days before any check. A since of DateTime.MinValue means
		/// no lower bound. IMAP SINCE is inclusive and BEFORE exclusive, so the result matches
		/// since ≤ internal date &lt; before.
		/// </summary>
		public static ImapCriterion ArrivedBetween(DateTime since, DateTime before)
		{
			since = since.Date;
			before = before.Date;
			if (since > before)
			{
				throw new ArgumentException("Lower bound is greater that upper bound.", "since");
			}
			// DateTime.MinValue is exempt because it means no lower bound.
			if (since.Year < 1970 && since != DateTime.MinValue)
			{
				throw new ArgumentOutOfRangeException("since", since, "Argument is out of range of valid values.");
			}
			if (before.Year < 1970)
			{
				throw new ArgumentOutOfRangeException("before", before, "Argument is out of range of valid values.");
			}
			// Two times on the same day, such as 9:00 and 17:00, become a single ON for that day.
			if (since == before)
			{
				return ArrivedOn(since);
			}
			if (since > DateTime.MinValue)
			{
				if (before < DateTime.MaxValue)
				{
					return Intersection(
						Leaf("SINCE", since), Leaf("BEFORE", before)
					);
				}
				return Leaf("SINCE", since);
			}
			else if (before < DateTime.MaxValue)
			{
				return Leaf("BEFORE", before);
			}
			else
			{
				return All;
			}
		}

		public static ImapCriterion SentOn(DateTime on)
		{
			if (on.Year < 1970)
			{
				throw new ArgumentOutOfRangeException("on", on, "Argument is out of range of valid values.");
			}
			return Leaf("SENTON", on);
		}

		/// <summary>
		/// Mirrors ArrivedBetween with the SENT keys, which IMAP matches against the Date header
		/// instead of the internal date.
		/// </summary>
		public static ImapCriterion SentBetween(DateTime since, DateTime before)
		{
			since = since.Date;
			before = before.Date;
			if (since > before)
			{
				throw new ArgumentException("Lower bound is greater that upper bound.", "since");
			}
			if (since.Year < 1970 && since != DateTime.MinValue)
			{
				throw new ArgumentOutOfRangeException("since", since, "Argument is out of range of valid values.");
			}
			if (before.Year < 1970)
			{
				throw new ArgumentOutOfRangeException("before", before, "Argument is out of range of valid values.");
			}
			if (since == before)
			{
				return SentOn(since);
			}
			if (since > DateTime.MinValue)
			{
				if (before < DateTime.MaxValue)
				{
					return Intersection(
						Leaf("SENTSINCE", since), Leaf("SENTBEFORE", before)
					);
				}
				return Leaf("SENTSINCE", since);
			}
			else if (before < DateTime.MaxValue)
			{
				return Leaf("SENTBEFORE", before);
			}
			else
			{
				return All;
			}
		}
		
		/// <summary>
		/// Turns inclusive bounds into IMAP's strict LARGER and SMALLER. For min 100 and max 200,
		/// this gives LARGER 99 SMALLER 201. A min of 0 becomes -1 and drops the LARGER term. A max
		/// of long.MaxValue is not incremented, which avoids overflow, and drops SMALLER. With both
		/// dropped the result is All.
		/// </summary>
		public static ImapCriterion SizeBetween(long min, long max)
		{
			if (min < 0)
			{
				throw new ArgumentOutOfRangeException("min", min, "Argument is out of range of valid values.");
			}
			if (max < 0)
			{
				throw new ArgumentOutOfRangeException("max", max, "Argument is out of range of valid values.");
			}
			if (min > max)
			{
				throw new ArgumentException("Lower bound is greater that upper bound.", "min");
			}
			min --;
			if (max < long.MaxValue)
			{
				max ++;
			}
			if (min > 0)
			{
				if (max < long.MaxValue)
				{
					return Intersection(
						Leaf("LARGER", min), Leaf("SMALLER", max)
					);
				}
				return Leaf("LARGER", min);
			}
			else if (max < long.MaxValue)
			{
				return Leaf("SMALLER", max);
			}
			else
			{
				return All;
			}
		}
		
		/// <summary>
		/// Null and empty terms are rejected here and in the other text factories below.
		/// </summary>
		public static ImapCriterion SubjectHas(string queryTerm)
		{
			if (queryTerm == null)
			{
				throw new ArgumentNullException("queryTerm");
			}
			if (queryTerm.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "queryTerm");
			}
			return Leaf("SUBJECT", queryTerm);
		}

		public static ImapCriterion BodyOrHeadersContain(string queryTerm)
		{
			if (queryTerm == null)
			{
				throw new ArgumentNullException("queryTerm");
			}
			if (queryTerm.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "queryTerm");
			}
			return Leaf("TEXT", queryTerm);
		}

		public static ImapCriterion BodyContains(string queryTerm)
		{
			if (queryTerm == null)
			{
				throw new ArgumentNullException("queryTerm");
			}
			if (queryTerm.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "queryTerm");
			}
			return Leaf("BODY", queryTerm);
		}

		/// <summary>
		/// A null header name is replaced before the checks; names may contain only ASCII letters,
		/// digits and hyphens. Value later reports the name and term as a pair.
		/// </summary>
		public static ImapCriterion HeaderContains(string headerName, string queryTerm)
		{
			if (headerName == null)
			{
				headerName = "";
			}
			if (queryTerm == null)
			{
				throw new ArgumentNullException("queryTerm");
			}
			if (queryTerm.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "queryTerm");
			}
			// check header name
			for (int i = 0; i < headerName.Length; i++)
			{
				char ch = headerName[i];
				if ((ch < 'a' || ch > 'z') && 
					(ch < 'A' || ch > 'Z') && 
					(ch < '0' || ch > '9') &&
					ch != '-')
				{
					throw new ArgumentException("Header name is invalid.", "headerName");
				}
			}
			return Leaf("HEADER", headerName, queryTerm);
		}

		/// <summary>
		/// When AppendTo runs with optimization on, this leaf goes out as HEADER FROM.
		/// </summary>
		public static ImapCriterion From(string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			if (address.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "address");
			}
			return Leaf("FROM", address);
		}

		public static ImapCriterion To(string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			if (address.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "address");
			}
			return Leaf("TO", address);
		}

		public static ImapCriterion Cc(string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			if (address.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "address");
			}
			return Leaf("CC", address);
		}

		public static ImapCriterion Bcc(string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			if (address.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "address");
			}
			return Leaf("BCC", address);
		}

		/// <summary>
		/// The keyword is also passed, as a one-element array, to
		/// ImapUtils.EnsureCorrectCustomFlags before the leaf is built.
		/// </summary>
		public static ImapCriterion Keyword(string keyword)
		{
			if (keyword == null)
			{
				throw new ArgumentNullException("keyword");
			}
			if (keyword.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "keyword");
			}
			ImapUtils.EnsureCorrectCustomFlags(new string[]{keyword});
			return Leaf("KEYWORD", keyword);
		}

		public static ImapCriterion NotKeyword(string keyword)
		{
			if (keyword == null)
			{
				throw new ArgumentNullException("keyword");
			}
			if (keyword.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "keyword");
			}
			ImapUtils.EnsureCorrectCustomFlags(new string[]{keyword});
			return Leaf("UNKEYWORD", keyword);
		}

		/// <summary>
		/// Empty sets are rejected. A UID set gets a "UID" keyword in front, while a
		/// sequence-number set is the leaf's only token and reports the name "NUMBER".
		/// </summary>
		public static ImapCriterion MessageSet(ImapMessageIdSet messageSet)
		{
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			if (messageSet.Count == 0)
			{
				throw new ArgumentException("Message set cannot be empty.", "messageSet");
			}
			if (messageSet.UseUniqueId)
			{
				return Leaf("UID", messageSet);
			}
			return Leaf(messageSet);
		}

		/// <summary>
		/// Wraps a two-token leaf, so AppendTo writes NOT followed by a grouped FROM and address.
		/// </summary>
		public static ImapCriterion NotFrom(string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			if (address.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "address");
			}
			return Not(Leaf("FROM", address));
		}

		public static ImapCriterion NotTo(string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			if (address.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "address");
			}
			return Not(Leaf("TO", address));
		}

		public static ImapCriterion NotCc(string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			if (address.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "address");
			}
			return Not(Leaf("CC", address));
		}

		public static ImapCriterion NotBcc(string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			if (address.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "address");
			}
			return Not(Leaf("BCC", address));
		}

		/// <summary>
		/// Adds one leaf per recognized flag, in the fixed order of the checks below, and ignores
		/// all other bits. Seen plus Flagged gives FLAGGED then SEEN. No flags gives All, and a
		/// single flag comes back from Intersection as that leaf alone.
		/// </summary>
		public static ImapCriterion HasFlags(ImapMessageFlags flags)
		{
			ArrayList list = new ArrayList();

			if ((flags & ImapMessageFlags.Answered) != 0) 
				list.Add(Leaf("ANSWERED"));
			if ((flags & ImapMessageFlags.Deleted) != 0) 
				list.Add(Leaf("DELETED"));
			if ((flags & ImapMessageFlags.Draft) != 0) 
				list.Add(Leaf("DRAFT"));
			if ((flags & ImapMessageFlags.Flagged) != 0) 
				list.Add(Leaf("FLAGGED"));
			if ((flags & ImapMessageFlags.Seen) != 0) 
				list.Add(Leaf("SEEN"));
			if ((flags & ImapMessageFlags.Recent) != 0) 
				list.Add(Leaf("RECENT"));

			if (list.Count == 0)
			{
				return All;
			}

			return Intersection((ImapCriterion[])list.ToArray(typeof(ImapCriterion)));
		}

		/// <summary>
		/// Same scheme with the negated keys; the negation of Recent is OLD.
		/// </summary>
		public static ImapCriterion DontHaveFlags(ImapMessageFlags flags)
		{
			ArrayList list = new ArrayList();

			if ((flags & ImapMessageFlags.Answered) != 0) 
				list.Add(Leaf("UNANSWERED"));
			if ((flags & ImapMessageFlags.Deleted) != 0) 
				list.Add(Leaf("UNDELETED"));
			if ((flags & ImapMessageFlags.Draft) != 0) 
				list.Add(Leaf("UNDRAFT"));
			if ((flags & ImapMessageFlags.Flagged) != 0) 
				list.Add(Leaf("UNFLAGGED"));
			if ((flags & ImapMessageFlags.Seen) != 0) 
				list.Add(Leaf("UNSEEN"));
			if ((flags & ImapMessageFlags.Recent) != 0) 
				list.Add(Leaf("OLD"));

			if (list.Count == 0)
			{
				return All;
			}

			return Intersection((ImapCriterion[])list.ToArray(typeof(ImapCriterion)));
		}

		/// <summary>
		/// Each access builds a new leaf instance, as do the properties below.
		/// </summary>
		public static ImapCriterion Recent
		{
			get { return Leaf("RECENT"); }
		}

		public static ImapCriterion Deleted
		{
			get { return Leaf("DELETED"); }
		}

		public static ImapCriterion New
		{
			get { return Leaf("NEW"); }
		}

		public static ImapCriterion NotRecent
		{
			get { return Leaf("OLD"); }
		}
		
		public static ImapCriterion NotSeen
		{
			get { return Leaf("UNSEEN"); }
		}
		
		/// <summary>
		/// Returns the same search key as NotSeen, UNSEEN.
		/// </summary>
		public static ImapCriterion Unread
		{
			get { return NotSeen; }
		}

		/// <summary>
		/// Also returned by the range and flag factories when they have no condition to add.
		/// </summary>
		public static ImapCriterion All
		{
			get { return Leaf("ALL"); }
		}
	}
}
