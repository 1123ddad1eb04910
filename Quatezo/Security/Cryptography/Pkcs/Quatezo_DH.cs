namespace Quatezo.Security.Cryptography.Pkcs
{
	using Quatezo;

	/// <summary>
	/// SignerInfos: SET OF SignerInfo.
	/// </summary>
	internal class Quatezo_DH : SetOf, IAsnSerializable
	{
		private readonly Quatezo_AH owner;

		public Quatezo_DH(Quatezo_AH owner)
			: base(AsnTag.L)
		{
			this.owner = owner;
		}

		public new Quatezo_CH this[int index]
		{
			get { return (Quatezo_CH)base[index]; }
		}

		/// <summary>
		/// Adds a signer to the message.
		/// </summary>
		public void Quatezo_L5C(Quatezo_CH signer)
		{
			signer.Quatezo_D8D(owner);
			base.Add(signer);
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			Quatezo_CH signer = new Quatezo_CH();
			base.Add(signer);
			return signer;
		}
	}
}
