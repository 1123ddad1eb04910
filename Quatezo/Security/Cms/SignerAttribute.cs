using System;
using System.Collections;
using System.Security.Cryptography;
namespace Quatezo.Security.Cms
{
	/// <summary>
	/// CryptographicAttribute in a SignerInfo.
	/// </summary>
	internal class SignerAttribute
		: Quatezo_GB
	{
	    private Quatezo_RG		_oid;
	    private readonly Quatezo_VE	_values = new Quatezo_VE();

		internal SignerAttribute()
		{
		}

		//
		// "values" is a collection of byte[].
		//
		public SignerAttribute(
			Quatezo_GE oid,
			ICollection values) : this(oid, CreateArray(values))
		{
		}
		
		/// <summary>
		/// Every element is checked before copying, so a null or non-byte[] entry fails with
		/// ArgumentException naming "values" rather than partway through CopyTo.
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
			Quatezo_GE	oid,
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

			_oid = new Quatezo_RG(oid);

			for (int i = 0; i < values.Length; i++)
			{
				var val = new Quatezo_DB();
				// Each value must be one complete encoding, since it is parsed here rather than
				// stored as given.
				Quatezo_JB.Quatezo_A2C(val, values[i]);
				_values.Quatezo_L5C(val);
			}
		}

		public Quatezo_GE Oid
		{
			get { return _oid == null ? null : _oid.Quatezo_U4C; }
		}

		public Quatezo_VE Values
		{
		    get { return _values; }
		}

		/// <summary>
		/// Only the first value is returned. An attribute with no values gives an empty array, not
		/// null.
		/// </summary>
		internal byte[] Value
		{
			get
			{
				if (_values.Count == 0)
				{
					return new byte[0];
				}

				return _values[0];
			}
		}

		public Quatezo_GE Quatezo_U4C => Oid;

		public Quatezo_VE Quatezo_J3D => Values;

		internal SignerAttribute Quatezo_K1C() => Copy();

		internal SignerAttribute Copy()
		{
			// The OID object is shared with the copy, while each value gets a new blob.
			var copy = new SignerAttribute
				{ _oid = _oid };

			for (int i = 0; i < _values.Count; i++)
			{
				byte[] val = _values[i];

				copy._values.Quatezo_L5C(new Quatezo_DB(val));
			}

			return copy;
		}

		void Quatezo_GB.Quatezo_CTC(
			Quatezo_FB	tag,
			bool	popTagValue,
			int		parsingMetaID)
		{
			Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, popTagValue);
		}

		Quatezo_GB Quatezo_GB.Quatezo_C1C(
			Quatezo_FB	tag,
			bool	popTagValue,
			int		parsingMetaID)
		{
		    int id = parsingMetaID;
		    switch (id)
		    {
		        case 0:
		            this._oid = new Quatezo_RG();
		            return this._oid;
		        case 1:
		            return this._values;
		    }
		    return null;
		}

		void Quatezo_GB.Quatezo_D1C(
			byte[]	encoded,
			int		index,
			int		length)
		{
		}

		/// <summary>
		/// An empty value set is accepted; only a missing type is rejected.
		/// </summary>
		void Quatezo_GB.Quatezo_I2B()
		{
			if (_oid == null)
			{
				throw new CryptographicException("Cryptographic attribute does not contain a type.");
			}
		}

		void Quatezo_GB.Quatezo_E1C(
			Quatezo_LB encodingContext)
		{
		    Quatezo_LB context = encodingContext;
		    context.Quatezo_P2C(this._oid, this._values);
		}
	}
}
