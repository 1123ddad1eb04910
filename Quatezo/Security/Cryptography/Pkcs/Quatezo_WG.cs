namespace Quatezo.Security.Cryptography.Pkcs
{
	/// <summary>
	/// RecipientInfos: SET OF RecipientInfo. Key transport recipients are read; the other kinds
	/// (tagged choices) are skipped.
	/// </summary>
	internal class Quatezo_WG : SetOf, IAsnSerializable
	{
		private readonly Quatezo_VF owner;

		public Quatezo_WG(Quatezo_VF owner)
			: base(AsnTag.L)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Adds a recipient to the message.
		/// </summary>
		public void Quatezo_L5C(Quatezo_TG recipient)
		{
			recipient.Quatezo_D8D(owner);
			base.Add((IAsnSerializable)recipient);
		}

		/// <summary>
		/// True when a recipient is of a kind other than key transport (the message is then
		/// version 3).
		/// </summary>
		public bool Quatezo_E8D
		{
			get
			{
				foreach (Quatezo_TG recipient in this)
				{
					if (!(recipient is Quatezo_UG))
					{
						return true;
					}
				}
				return false;
			}
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			if (tag != AsnTag.M)
			{
				return null;
			}
			Quatezo_UG recipient = new Quatezo_UG();
			base.Add(recipient);
			return recipient;
		}
	}
}
