namespace Quatezo.Security.Cryptography.Pkcs
{
	using Quatezo.Security.Certificates;

	/// <summary>
	/// A recipient of an enveloped message (RecipientInfo): who it is, and the content-encryption
	/// key encrypted for it.
	/// </summary>
	internal abstract class RecipientInfo
	{
		private EnvelopedData owner;
		private CertificateWrapper certificate;

		protected RecipientInfo()
		{
		}

		protected RecipientInfo(CertificateWrapper certificate)
		{
			this.certificate = certificate;
		}

		/// <summary>
		/// The message the recipient belongs to, whose key it encrypts.
		/// </summary>
		protected EnvelopedData Owner
		{
			get { return owner; }
		}

		public void SetOwner(EnvelopedData message)
		{
			owner = message;
		}

		/// <summary>
		/// The recipient's certificate, or null when it was not found.
		/// </summary>
		public CertificateWrapper Certificate
		{
			get { return certificate; }
		}

		/// <summary>
		/// True when the private key of the recipient's certificate is at hand.
		/// </summary>
		public bool HasPrivateKey
		{
			get { return certificate != null && certificate.HasPrivateKey; }
		}

		/// <summary>
		/// Looks the recipient's certificate up; a certificate found (in a store, with its key)
		/// replaces the one held.
		/// </summary>
		public void ResolveCertificate(CertificateStore extraStore, ICertificateResolver resolver)
		{
			if (resolver == null)
			{
				return;
			}
			CertificateChain chain = resolver.Resolve(RecipientIdentifier, extraStore);
			if (chain != null && chain.Count > 0)
			{
				certificate = chain[0];
			}
		}

		public abstract SubjectIdentifier RecipientIdentifier { get; }

		public abstract int Version { get; }

		/// <summary>
		/// The encrypted content-encryption key.
		/// </summary>
		public abstract byte[] EncryptedKey { get; }

		public abstract RecipientInfo Clone();

		/// <summary>
		/// The content-encryption key, or null when this recipient cannot decrypt it.
		/// </summary>
		public abstract byte[] DecryptContentEncryptionKey(bool silent);
	}
}
