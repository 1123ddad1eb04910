namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Certificate extensions: SEQUENCE OF Extension.
	/// </summary>
	internal class Quatezo_GC : SetOf, IAsnSerializable
	{
		public Quatezo_GC()
			: base(AsnTag.M)
		{
		}

		public Quatezo_GC(byte[] encoded)
			: this()
		{
			AsnSerializer.Deserialize(this, encoded);
		}

		public new Quatezo_HC this[int index]
		{
			get { return (Quatezo_HC)base[index]; }
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			Quatezo_HC extension = new Quatezo_HC();
			Add(extension);
			return extension;
		}
	}
}
