/*
 * Models a signer attribute as an object identifier plus a set of raw ASN.1 values. The public
 * constructors take byte arrays, and each array is deserialized into its own AsnRawElement. During
 * parsing, GetElementToParse hands out a new identifier for element 0 and the existing value set
 * for element 1. ProcessElements then rejects an attribute that never received a type. Encode
 * writes the identifier followed by the value set.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
namespace Quatezo.Security.Cms
{
	/// <summary>
	/// CryptographicAttribute in a SignerInfo.
	/// </summary>
	internal class SignerAttribute
		: IAsnSerializable
	{
	    private AsnObjectIdentifier		_oid;
	    private readonly SetOfAttributeValues	_values = new SetOfAttributeValues();

		internal SignerAttribute()
		{
		}

		//
		// "values" is a collection of byte[].
		//
		public SignerAttribute(
			PkcsObjectIdentifier oid,
			ICollection values) : this(oid, CreateArray(values))
		{
		}
		
		/// <summary>
		/// Checks every item before copying, so a collection holding any non-byte[] item throws
		/// ArgumentException and nothing is copied. The array is sized from Count.
		/// </summary>
		private static byte[][] CreateArray(ICollection values)
		{
			byte[][] copy = new byte[values.Count][];

			foreach (object v in values)
			{
				if (!(v is byte[]))
				{
					throw new ArgumentException("The collection contains a value that is not an array of bytes.", "values");
				}
			}

			values.CopyTo(copy, 0);

			return copy;
		}

		public SignerAttribute(
			PkcsObjectIdentifier	oid,
			params byte[][]			values)
		{
			if (oid == null)
			{
				throw new ArgumentNullException("oid");
			}

			if (values == null)
			{
				throw new ArgumentNullException("values");
			}

			_oid = new AsnObjectIdentifier(oid);

			// Each array must hold a complete encoded element, because it is parsed rather than
			// stored as opaque bytes.
			for (int i = 0; i < values.Length; i++)
			{
				var val = new AsnRawElement();
				AsnSerializer.Deserialize(val, values[i]);
				_values.Add(val);
			}
		}

		public PkcsObjectIdentifier Oid
		{
			get { return _oid == null ? null : _oid.Oid; }
		}

		public SetOfAttributeValues Values
		{
		    get { return _values; }
		}

		internal byte[] Value
		{
			get
			{
				// An attribute with no values yields a zero-length array instead of throwing. Only
				// the first value is ever exposed here.
				if (_values.Count == 0)
				{
					return new byte[0];
				}

				return _values[0];
			}
		}

		internal SignerAttribute Copy()
		{
			// The identifier object is shared with the copy, but each value is rebuilt as a new
			// AsnRawElement. Changing a value in one attribute therefore does not affect the
			// other.
			var copy = new SignerAttribute
				{ _oid = _oid };

			for (int i = 0; i < _values.Count; i++)
			{
				byte[] val = _values[i];

				copy._values.Add(new AsnRawElement(val));
			}

			return copy;
		}

		void IAsnSerializable.Parse(
			AsnTag	tag,
			bool	popTagValue,
			int		parsingMetaID)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, popTagValue);
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(
			AsnTag	tag,
			bool	popTagValue,
			int		parsingMetaID)
		{
		    int id = parsingMetaID;
		    switch (id)
		    {
		        case 0:
		            this._oid = new AsnObjectIdentifier();
		            return this._oid;
		        case 1:
		            // Returns the readonly set itself, so parsed values are added to the
		            // collection that Values exposes.
		            return this._values;
		    }
		    return null;
		}

		void IAsnSerializable.Decode(
			byte[]	encoded,
			int		index,
			int		length)
		{
		}

		void IAsnSerializable.ProcessElements()
		{
			if (_oid == null)
			{
				throw new CryptographicException("Cryptographic attribute does not contain a type.");
			}
		}

		void IAsnSerializable.Encode(
			AsnEncodingContext encodingContext)
		{
		    AsnEncodingContext context = encodingContext;
		    context.EncodeValues(this._oid, this._values);
		}
	}
}
