namespace Quatezo.Security.Cryptography.Pkcs
{
	using Quatezo.Security.Certificates;

	/// <summary>
	/// A recipient of an enveloped message (RecipientInfo): who it is, and the content-encryption
	/// key encrypted for it.
	/// </summary>
	internal abstract class Quatezo_TG
	{
		private Quatezo_VF owner;
		private CertificateWrapper certificate;

		protected Quatezo_TG()
		{
		}

		protected Quatezo_TG(CertificateWrapper certificate)
		{
			this.certificate = certificate;
		}

		/// <summary>
		/// The message the recipient belongs to, whose key it encrypts.
		/// </summary>
		protected Quatezo_VF Owner
		{
			get { return owner; }
		}

		public void Quatezo_D8D(Quatezo_VF message)
		{
			owner = message;
		}

		/// <summary>
		/// The recipient's certificate, or null when it was not found.
		/// </summary>
		public CertificateWrapper Quatezo_XB
		{
			get { return certificate; }
		}

		/// <summary>
		/// True when the private key of the recipient's certificate is at hand.
		/// </summary>
		public bool Quatezo_R6C
		{
			get { return certificate != null && certificate.HasPrivateKey; }
		}

		/// <summary>
		/// Looks the recipient's certificate up; a certificate found (in a store, with its key)
		/// replaces the one held.
		/// </summary>
		public void Quatezo_N7D(CertificateStore extraStore, ICertificateResolver resolver)
		{
			if (resolver == null)
			{
				return;
			}
			CertificateChain chain = resolver.Resolve(Quatezo_Y7D, extraStore);
			if (chain != null && chain.Count > 0)
			{
				certificate = chain[0];
			}
		}

		public abstract SubjectIdentifier Quatezo_Y7D { get; }

		public abstract int Quatezo_G8D { get; }

		/// <summary>
		/// The encrypted content-encryption key.
		/// </summary>
		public abstract byte[] Quatezo_A8D { get; }

		public abstract Quatezo_TG Quatezo_K1C();

		/// <summary>
		/// The content-encryption key, or null when this recipient cannot decrypt it.
		/// </summary>
		public abstract byte[] Quatezo_K7C(bool silent);
	}
}
