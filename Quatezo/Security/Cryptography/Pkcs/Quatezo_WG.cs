namespace Quatezo.Security.Cryptography.Pkcs
{
	/// <summary>
	/// RecipientInfos: SET OF RecipientInfo. Key transport recipients are read; the other kinds
	/// (tagged choices) are skipped.
	/// </summary>
	internal class Quatezo_WG : Quatezo_QF, Quatezo_GB
	{
		private readonly Quatezo_VF owner;

		public Quatezo_WG(Quatezo_VF owner)
			: base(Quatezo_FB.L)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Adds a recipient to the message.
		/// </summary>
		public void Quatezo_L5C(Quatezo_TG recipient)
		{
			recipient.Quatezo_D8D(owner);
			base.Quatezo_L5C((Quatezo_GB)recipient);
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

		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
		{
			if (tag != Quatezo_FB.M)
			{
				return null;
			}
			Quatezo_UG recipient = new Quatezo_UG();
			base.Quatezo_L5C(recipient);
			return recipient;
		}
	}
}
