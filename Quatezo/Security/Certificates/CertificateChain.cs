namespace Quatezo.Security.Certificates
{
	using System.Collections;
	using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// A certificate chain: the certificate first, then its issuers.
	/// </summary>
	internal class CertificateChain
	{
		private readonly ArrayList certificates = new ArrayList();

		public CertificateChain()
		{
		}

		public int Count
		{
			get { return certificates.Count; }
		}

		public CertificateWrapper this[int index]
		{
			get { return (CertificateWrapper)certificates[index]; }
		}

		/// <summary>
		/// The chain of the certificate, its issuers taken from the extra store and the system's
		/// stores. The certificate itself stays first, as given (with its private key).
		/// </summary>
		public static CertificateChain BuildFrom(CertificateWrapper certificate, CertificateStore extraStore)
		{
			CertificateChain chain = new CertificateChain();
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
				chain.certificates.Add(new CertificateWrapper(builder.ChainElements[i].Certificate, null));
			}
			return chain;
		}
	}
}
