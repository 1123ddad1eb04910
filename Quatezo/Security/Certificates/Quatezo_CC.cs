namespace Quatezo.Security.Certificates
{
	using System.Collections;
	using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// A certificate chain: the certificate first, then its issuers.
	/// </summary>
	internal class Quatezo_CC
	{
		private readonly ArrayList certificates = new ArrayList();

		public Quatezo_CC()
		{
		}

		public int Quatezo_Z9C
		{
			get { return certificates.Count; }
		}

		public Quatezo_XB this[int index]
		{
			get { return (Quatezo_XB)certificates[index]; }
		}

		/// <summary>
		/// The chain of the certificate, its issuers taken from the extra store and the system's
		/// stores. The certificate itself stays first, as given (with its private key).
		/// </summary>
		public static Quatezo_CC Quatezo_DAD(Quatezo_XB certificate, Quatezo_OC extraStore)
		{
			Quatezo_CC chain = new Quatezo_CC();
			chain.certificates.Add(certificate);
			X509Chain builder = new X509Chain();
			builder.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			if (extraStore != null)
			{
				builder.ChainPolicy.ExtraStore.AddRange(extraStore.Certificates);
			}
			builder.Build(certificate.Certificate);
			for (int i = 1; i < builder.ChainElements.Count; i++)
			{
				chain.certificates.Add(new Quatezo_XB(builder.ChainElements[i].Certificate, null));
			}
			return chain;
		}
	}
}
