using System;
using System.Collections;
using System.Collections.Generic;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The header fields of a message or a MIME part, in their order. Names compare without case.
	/// </summary>
	[Serializable]
	public sealed class MailHeaderCollection : IEnumerable<MailHeader>
	{
		private readonly List<MailHeader> headers = new List<MailHeader>();
		private int version;

		public int Count
		{
			get { return headers.Count; }
		}

		public MailHeader this[int index]
		{
			get { return headers[index]; }
		}

		/// <summary>
		/// The first field with the name, or null.
		/// </summary>
		public MailHeader this[string name]
		{
			get
			{
				int index = IndexOf(name);
				return index < 0 ? null : headers[index];
			}
		}

		public void Add(string name, string value)
		{
			Add(new MailHeader(name, value));
		}

		public void Add(MailHeader header)
		{
			if (header == null) throw new ArgumentNullException("header");
			headers.Add(header);
			version++;
		}

		/// <summary>
		/// Removes every field with the name.
		/// </summary>
		public void Remove(string name)
		{
			headers.RemoveAll(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
			version++;
		}

		/// <summary>
		/// Puts the value in place of the first field with the name and drops the others; adds the
		/// field at the end when there is none.
		/// </summary>
		internal void Set(string name, object value)
		{
			int index = IndexOf(name);
			MailHeader header = new MailHeader(name, value);
			if (index < 0)
			{
				Add(header);
				return;
			}
			Remove(name);
			headers.Insert(index, header);
		}

		internal void RemoveAt(int index)
		{
			headers.RemoveAt(index);
			version++;
		}

		/// <summary>
		/// Changes with every change of the fields, so a part can tell whether its headers as read
		/// still hold.
		/// </summary>
		internal int Version
		{
			get { return version; }
		}

		private int IndexOf(string name)
		{
			return headers.FindIndex(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public IEnumerator<MailHeader> GetEnumerator()
		{
			return headers.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return headers.GetEnumerator();
		}
	}
}
