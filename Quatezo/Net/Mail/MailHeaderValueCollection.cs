/*
 * Keeps header-value items of one type, fixed at construction, in an ArrayList, checking each item
 * on add and on indexed set, and writes them as a comma-separated list. Serialization stores the
 * item type's assembly-qualified name with the list, and the serialization constructor restores
 * both.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Quatezo.Mail;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A header value made of a list of items of one type, such as an address list.
	/// </summary>
	[Serializable]
	public abstract class MailHeaderValueCollection : IMailHeader, IEnumerable, ISerializable
	{
		private readonly Type itemType;
		private readonly ArrayList items;

		protected MailHeaderValueCollection(Type itemType)
		{
			this.itemType = itemType;
			items = new ArrayList();
		}

		protected MailHeaderValueCollection(SerializationInfo info, StreamingContext context)
		{
			// Passing true makes a stored type name that no longer resolves throw instead of
			// giving null.
			itemType = Type.GetType(info.GetString("type"), true);
			items = (ArrayList) info.GetValue("items", typeof (ArrayList));
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("type", itemType.AssemblyQualifiedName);
			info.AddValue("items", items);
		}

		public int Count
		{
			get { return items.Count; }
		}

		protected object this[int index]
		{
			get { return items[index]; }
			set
			{
				Check(value);
				items[index] = value;
			}
		}

		internal int _Add_(object item)
		{
			Check(item);
			// ArrayList.Add returns the new item's index, so a third item returns 2.
			return items.Add(item);
		}

		private void Check(object item)
		{
			if (item == null) throw new ArgumentNullException("item", MailStrings.NullItemInCollection);
			// Instances of subclasses of the item type pass, as IsInstanceOfType allows them.
			if (!itemType.IsInstanceOfType(item)) throw new ArgumentException(MailStrings.InvalidItemType, "item");
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public void CopyTo(Array array, int index)
		{
			items.CopyTo(array, index);
		}

		/// <summary>
		/// Writes the items separated by ", ".
		/// </summary>
		public virtual void Encode(TextWriter writer)
		{
			for (int i = 0; i < items.Count; i++)
			{
				// The separator goes before every item but the first, so three items give "a, b,
				// c".
				if (i > 0) writer.Write(", ");
				((IMailHeader) items[i]).Encode(writer);
			}
		}
	}
}
