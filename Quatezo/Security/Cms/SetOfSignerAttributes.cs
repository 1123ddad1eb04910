using System;
using Quatezo.Security.Certificates;
namespace Quatezo.Security.Cms
{
	/// <summary>
	/// Represents a collection of cryptographic attribute objects that are associated with a signer.
	/// </summary>
	internal class SetOfSignerAttributes
		: SetOf
		, IAsnSerializable
	{
		internal SetOfSignerAttributes()
			: base(AsnTag.SetOf)
		{
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(
			AsnTag tag,
			bool popTagValue,
			int parsingMetaID)
		{
			// Each element is appended before it is parsed, so the set holds attributes in encoded
			// order.
			IAsnSerializable elementToParse = new SignerAttribute();

			base.Add(elementToParse);

			return elementToParse;
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <returns>
		/// The element at the specified index.
		/// </returns>
		public new SignerAttribute this[int index]
		{
			get { return (SignerAttribute)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Gets a specific signer attribute based on the provided OID
		/// </summary>
		public SignerAttribute this[string oid]
		{
			get
			{
				if (oid == null)
				{
					throw new ArgumentNullException("oid");
				}

				SignerAttribute retVal = null;
				// Returns the first attribute whose OID string equals oid exactly, or null when
				// none does.
				foreach (SignerAttribute item in this)
				{
					if (item.Oid.Value == oid)
					{
						retVal = item;
						break;
					}
				}
				return retVal;
			}
		}

		/// <summary>
		/// Adds an item to the list.
		/// </summary>
		public void Add(SignerAttribute attribute)
		{
			if (attribute == null)
			{
				throw new ArgumentNullException("attribute");
			}

			base.Add(attribute);
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the
		/// collection.
		/// </summary>
		public void Remove(SignerAttribute attribute)
		{
			if (attribute == null)
			{
				throw new ArgumentNullException("attribute");
			}
			base.Remove(attribute);
		}

		internal void Remove(string oid)
		{
			if (oid == null)
			{
				throw new ArgumentNullException("oid");
			}

			for (int index = 0; index < this.Count; index++)
			{
				if (this[index].Oid.Value == oid)
				{
					this.RemoveAt(index);
					// Step back so the element that slid into the removed slot is checked as well.
					// With matches at 1 and 2, removing 1 moves the second match to 1, which is
					// then tested again. Every match is removed, not just the first.
					index--;
				}
			}
		}

		/// <summary>
		/// Copies the elements of this collection to an array, starting at a specified
		///  array index.
		/// </summary>
		public void CopyTo(SignerAttribute[] array, int index)
		{
			base.CopyTo(array, index);
		}
	}
}
