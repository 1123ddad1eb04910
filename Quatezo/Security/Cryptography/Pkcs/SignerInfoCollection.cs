/*
 * Keeps a message's signers as an ASN.1 SET OF, linking each added signer to the owning
 * SignedData, and while decoding creates one empty SignerInfo per child.
 */
namespace Quatezo.Security.Cryptography.Pkcs
{
	using Quatezo;

	/// <summary>
	/// SignerInfos: SET OF SignerInfo.
	/// </summary>
	internal class SignerInfoCollection : SetOf, IAsnSerializable
	{
		private readonly SignedData owner;

		public SignerInfoCollection(SignedData owner)
			: base(AsnTag.SetOf)
		{
			this.owner = owner;
		}

		public new SignerInfo this[int index]
		{
			get { return (SignerInfo)base[index]; }
		}

		/// <summary>
		/// Adds a signer to the message.
		/// </summary>
		public void Add(SignerInfo signer)
		{
			signer.SetOwner(owner);
			base.Add(signer);
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			SignerInfo signer = new SignerInfo();
			// The signer is appended before its contents are parsed, so signers keep the order of
			// the encoded children.
			base.Add(signer);
			return signer;
		}
	}
}
