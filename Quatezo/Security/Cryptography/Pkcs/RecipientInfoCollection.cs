namespace Quatezo.Security.Cryptography.Pkcs
{
	/// <summary>
	/// RecipientInfos: SET OF RecipientInfo. Key transport recipients are read; the other kinds
	/// (tagged choices) are skipped.
	/// </summary>
	internal class RecipientInfoCollection : SetOf, IAsnSerializable
	{
		private readonly EnvelopedData owner;

		public RecipientInfoCollection(EnvelopedData owner)
			: base(AsnTag.SetOf)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Adds a recipient to the message.
		/// </summary>
		public void Add(RecipientInfo recipient)
		{
			recipient.SetOwner(owner);
			base.Add((IAsnSerializable)recipient);
		}

		/// <summary>
		/// True when a recipient is of a kind other than key transport (the message is then
		/// version 3).
		/// </summary>
		public bool HasNonKeyTransportRecipients
		{
			get
			{
				foreach (RecipientInfo recipient in this)
				{
					if (!(recipient is KeyTransRecipientInfo))
					{
						return true;
					}
				}
				return false;
			}
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			if (tag != AsnTag.Sequence)
			{
				return null;
			}
			KeyTransRecipientInfo recipient = new KeyTransRecipientInfo();
			base.Add(recipient);
			return recipient;
		}
	}
}
