namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The kind of an ImapCriterion node: a single search key, or a join of its children.
	/// </summary>
	public enum ImapSearchParameterType
	{
		Leaf = 0,
		And = 1,
		Or = 2,
		Not = 3
	}
}
