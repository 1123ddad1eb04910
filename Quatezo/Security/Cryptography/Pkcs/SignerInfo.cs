/*
 * Represents one signer of a signed message, both when a message is signed and when one is read
 * and checked. Signing needs SetOwner first, because the content digest, content type, resolver
 * and silent flag all come from the owning message. It builds the signed attributes, keeps their
 * exact encoding and signs the hash of that encoding. Reading goes through GetElementToParse for
 * each child, and ProcessElements then turns the raw [0] attributes into that same encoding.
 * Validate needs a certificate, from the constructor, ResolveCertificate or Sign. It checks the
 * signature against the owner's content digest and can also check the certificate chain.
 */
namespace Quatezo.Security.Cryptography.Pkcs
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;
	using Quatezo;
	using Quatezo.Security.Certificates;
	using Quatezo.Security.Cms;

	/// <summary>
	/// SignerInfo: one signer of a signed message (SignedData), its certificate, digest and
	/// signature algorithms, signed attributes and signature.
	/// </summary>
	internal class SignerInfo : IAsnSerializable
	{
		/// <summary>
		/// These OIDs are the keys used to look attributes up in the signed attribute set when
		/// verifying.
		/// </summary>
		private const string ContentTypeAttribute = "1.2.840.113549.1.9.3";
		private const string MessageDigestAttribute = "1.2.840.113549.1.9.4";
		private const string SigningTimeAttribute = "1.2.840.113549.1.9.5";
		private const string CapabilitiesAttribute = "1.2.840.113549.1.9.15";

		private SignedData owner;
		private SubjectIdentifier signerId;
		private PkcsAlgorithmIdentifier digestAlgorithm;
		/// <summary>
		/// Holds the raw [0] element only between parsing and ProcessElements, which converts it
		/// and clears it.
		/// </summary>
		private AsnRawElement signedAttributesRead;
		private SetOfSignerAttributes signedAttributes;
		/// <summary>
		/// These are the exact bytes that were hashed for the signature and that Encode writes
		/// back, so they must not be rebuilt after signing.
		/// </summary>
		private byte[] signedAttributesEncoding;
		private PkcsAlgorithmIdentifier signatureAlgorithm;
		private AsnOctetString signature;
		/// <summary>
		/// Starts as an empty set so Encode can test Count and the parser can fill it.
		/// </summary>
		private SetOfSignerAttributes unsignedAttributes = new SetOfSignerAttributes();
		private CertificateWrapper certificate;
		/// <summary>
		/// Set by ResolveCertificate or FindPrivateKey, or built lazily in AddCertificates.
		/// </summary>
		private CertificateChain chain;

		/// <summary>
		/// For the decoder.
		/// </summary>
		internal SignerInfo()
		{
		}

		/// <summary>
		/// A signer by the certificate (named by issuer and serial number) with the hash. Its
		/// private key is the certificate's, or that of the same certificate in a store.
		/// </summary>
		public SignerInfo(CertificateWrapper certificate, HashAlgorithmType hashAlgorithm)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}
			this.certificate = certificate;
			// A signer built here is named by issuer and serial number, so its Version is 1.
			signerId = new SubjectIdentifier(new IssuerAndSerialNumber(certificate.GetIssuerName(), certificate.GetSerialNumber()));
			digestAlgorithm = new PkcsAlgorithmIdentifier(PkcsAlgorithmIdentifier.GetDigestOid(hashAlgorithm));
		}

		/// <summary>
		/// The signer's certificate, or null when it was not found.
		/// </summary>
		public CertificateWrapper Certificate
		{
			get { return certificate; }
		}

		public bool HasSignature
		{
			get { return signature != null; }
		}

		public int Version
		{
			get { return signerId.Type == SubjectIdentifierType.SubjectKeyIdentifier ? 3 : 1; }
		}

		public void SetOwner(SignedData message)
		{
			owner = message;
		}

		/// <summary>
		/// Looks the signer's certificate up.
		/// </summary>
		public void ResolveCertificate(CertificateStore extraStore, ICertificateResolver resolver)
		{
			if (resolver == null)
			{
				return;
			}
			// The first certificate of the chain is taken as the signer's, and the whole chain is
			// kept for AddCertificates.
			CertificateChain found = resolver.Resolve(signerId, extraStore);
			if (found != null && found.Count > 0)
			{
				chain = found;
				certificate = found[0];
			}
		}

		public bool UsesDigestAlgorithm(PkcsAlgorithmIdentifier digest)
		{
			// Only the OID strings are compared; the algorithm parameters play no part.
			return digestAlgorithm.Oid.Value == digest.Oid.Value;
		}

		public SignerInfo Clone(SignedData message)
		{
			// The copy shares the identifier, algorithms, signature, certificate, chain and
			// encoding array with this one. The attribute sets get fresh copies so that changes to
			// one signer's sets do not reach the other.
			SignerInfo copy = (SignerInfo)MemberwiseClone();
			copy.owner = message;
			copy.signedAttributes = Copy(signedAttributes);
			copy.unsignedAttributes = Copy(unsignedAttributes);
			return copy;
		}

		private static SetOfSignerAttributes Copy(SetOfSignerAttributes attributes)
		{
			if (attributes == null)
			{
				return null;
			}
			SetOfSignerAttributes copy = new SetOfSignerAttributes();
			foreach (SignerAttribute attribute in attributes)
			{
				copy.Add((IAsnSerializable)attribute.Copy());
			}
			return copy;
		}

		/// <summary>
		/// Signs the message's content: the signed attributes (content type, signing time, message
		/// digest, S/MIME capabilities) are made and signed with the private key.
		/// </summary>
		public void Sign(SigningOptions options)
		{
			if (owner == null)
			{
				throw new CryptographicException("The signer is not part of a message.");
			}
			CertificateWrapper signer = FindPrivateKey();
			HashAlgorithmType hashAlgorithm = digestAlgorithm.GetHashAlgorithm();
			// This is the digest of the message content itself; it goes into the message-digest
			// attribute, not directly under the signature.
			byte[] digest = owner.GetContentDigest(digestAlgorithm);

			// Any attributes read or made before are replaced, so signing again produces a fresh
			// set.
			signedAttributes = new SetOfSignerAttributes();
			AddAttribute(ContentTypeAttribute, new AsnObjectIdentifier(owner.ContentType));
			DateTime now = DateTime.UtcNow;
			// Before year 2050 the time is written as UTCTime, yyMMddHHmmss plus Z, which is 13
			// characters. From 2050 on it is written as GeneralizedTime with a four-digit year,
			// which is 15 characters.
			AddAttribute(SigningTimeAttribute, now.Year < 2050
				? new AsnCharacterString(AsnTag.UtcTime, Encoding.ASCII.GetBytes(now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z"))
				: new AsnCharacterString(AsnTag.GeneralizedTime, Encoding.ASCII.GetBytes(now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z")));
			AddAttribute(MessageDigestAttribute, new AsnOctetString(digest, false));
			AddAttribute(CapabilitiesAttribute, Capabilities());
			// The encoding is made once and stored, so the hashed bytes and the encoded bytes are
			// the same.
			signedAttributesEncoding = AsnEncodingContext.GetEncoded(signedAttributes);

			// The signature covers the encoded attributes, not the content; the content is bound
			// through the digest attribute added above.
			byte[] hash = digestAlgorithm.CreateHashAlgorithm().ComputeHash(signedAttributesEncoding);
			KeyAlgorithm keyAlgorithm = signer.KeyAlgorithm;
			// The platform signature is converted by FormatSignature for the key algorithm, and
			// VerifySignature undoes this with ParseSignature.
			byte[] value = SignatureUtility.FormatSignature(signer.SignHash(hash, hashAlgorithm, owner.Silent), keyAlgorithm);
			if (keyAlgorithm == KeyAlgorithm.Dsa)
			{
				// SHA-256 gets the DSA-with-SHA-256 OID and every other hash gets
				// 1.2.840.10040.4.3. Both map back to a DSA key in PkcsAlgorithmIdentifier.
				signatureAlgorithm = new PkcsAlgorithmIdentifier(new PkcsObjectIdentifier(hashAlgorithm == HashAlgorithmType.SHA256 ? "2.16.840.1.101.3.4.3.2" : "1.2.840.10040.4.3"));
			}
			else
			{
				// Every non-DSA key is labelled rsaEncryption with NULL parameters.
				signatureAlgorithm = new PkcsAlgorithmIdentifier(new PkcsObjectIdentifier("1.2.840.113549.1.1.1"), new byte[] { 5, 0 });
			}
			signature = new AsnOctetString(value, false);
			// The certificate becomes the one that holds the private key, which may be the copy
			// the resolver found.
			certificate = signer;
		}

		/// <summary>
		/// The certificate if it has its private key, else the same certificate from the stores
		/// the message's resolver searches.
		/// </summary>
		private CertificateWrapper FindPrivateKey()
		{
			if (certificate != null && certificate.HasPrivateKey)
			{
				return certificate;
			}
			if (owner.CertificateResolver != null)
			{
				// No extra store is passed, so only the resolver's own stores are searched.
				CertificateChain found = owner.CertificateResolver.Resolve(signerId, null);
				// A match without its private key is not enough; the method then falls through to
				// the exception.
				if (found != null && found.Count > 0 && found[0].HasPrivateKey)
				{
					chain = found;
					return found[0];
				}
			}
			throw new CryptographicException("The private key of the signer's certificate was not found.");
		}

		private void AddAttribute(string oid, IAsnSerializable value)
		{
            // Each value is stored as its complete encoding, which VerifySignature deserializes
            // again.
            signedAttributes.Add((IAsnSerializable)new SignerAttribute(new PkcsObjectIdentifier(oid), AsnEncodingContext.GetEncoded(value)));
		}

		/// <summary>
		/// The content-encryption algorithms this side reads, strongest first.
		/// </summary>
		private static SecureMimeCapabilityCollection Capabilities()
		{
			SecureMimeCapabilityCollection capabilities = new SecureMimeCapabilityCollection();
			capabilities.Add(new SecureMimeCapability(new PkcsObjectIdentifier("2.16.840.1.101.3.4.1.42")));
			capabilities.Add(new SecureMimeCapability(new PkcsObjectIdentifier("2.16.840.1.101.3.4.1.22")));
			capabilities.Add(new SecureMimeCapability(new PkcsObjectIdentifier("2.16.840.1.101.3.4.1.2")));
			capabilities.Add(new SecureMimeCapability(new PkcsObjectIdentifier("1.2.840.113549.3.7")));
			// The RC2 entries carry the effective key length as an INTEGER parameter: 128, 64 and
			// later 40 bits.
			capabilities.Add(new SecureMimeCapability(new PkcsObjectIdentifier("1.2.840.113549.3.2"), AsnEncodingContext.GetEncoded(new AsnInteger(128))));
			capabilities.Add(new SecureMimeCapability(new PkcsObjectIdentifier("1.2.840.113549.3.2"), AsnEncodingContext.GetEncoded(new AsnInteger(64))));
			capabilities.Add(new SecureMimeCapability(new PkcsObjectIdentifier("1.3.14.3.2.7")));
			capabilities.Add(new SecureMimeCapability(new PkcsObjectIdentifier("1.2.840.113549.3.2"), AsnEncodingContext.GetEncoded(new AsnInteger(40))));
			return capabilities;
		}

		/// <summary>
		/// Checks the signature over the message's content and, unless told not to, the signer's
		/// certificate chain.
		/// </summary>
		public SignatureValidationResult Validate(bool verifySignatureOnly, CertificateVerificationOptions options)
		{
			SignatureValidationResult result = new SignatureValidationResult();
			if (certificate == null)
			{
				// Without a certificate, neither the signature nor the chain is checked, and
				// CertificateNotFound is the only status.
				result.AddStatus(SignatureValidationStatus.CertificateNotFound);
				return result;
			}
			if (!VerifySignature())
			{
				result.AddStatus(SignatureValidationStatus.SignatureNotValid);
			}
			if (!verifySignatureOnly)
			{
				// The chain result is added whether or not the signature matched.
				result.AddCertificateResult(VerifyCertificate());
			}
			return result;
		}

		private bool VerifySignature()
		{
			byte[] digest = owner.GetContentDigest(digestAlgorithm);
			if (digest == null)
			{
				return false;
			}
			// Without signed attributes, the signature must be directly over the content digest.
			byte[] signedHash = digest;
			if (signedAttributes != null)
			{
				// The attributes must name the content's type and hold its digest; the signature
				// is over their encoding.
				SignerAttribute messageDigest = signedAttributes[MessageDigestAttribute];
				SignerAttribute contentType = signedAttributes[ContentTypeAttribute];
				if (messageDigest == null || contentType == null)
				{
					return false;
				}
				AsnOctetString digestValue = new AsnOctetString();
				AsnSerializer.Deserialize(digestValue, messageDigest.Value);
				AsnObjectIdentifier type = new AsnObjectIdentifier();
				AsnSerializer.Deserialize(type, contentType.Value);
				// A digest that differs from the content, or a content type other than the
				// message's, fails before any key operation.
				if (!AsnInteger.AreEqual(digestValue.Value, digest) || type.Oid.Value != owner.ContentType.Value)
				{
					return false;
				}
				// The hash is taken over the stored SET-tagged encoding, the same bytes Sign
				// hashed.
				signedHash = digestAlgorithm.CreateHashAlgorithm().ComputeHash(signedAttributesEncoding);
			}
			KeyAlgorithm keyAlgorithm = certificate.KeyAlgorithm;
			try
			{
				return certificate.VerifyHash(signedHash, digestAlgorithm.GetHashAlgorithm(), SignatureUtility.ParseSignature(signature.Value, keyAlgorithm));
			}
			catch (CryptographicException)
			{
				// A signature that cannot be parsed or checked counts as a mismatch, which
				// Validate reports as SignatureNotValid.
				return false;
			}
		}

		/// <summary>
		/// Builds the chain of the signer's certificate, with the message's certificates at hand.
		/// </summary>
		private CertificateVerificationResult VerifyCertificate()
		{
			X509Chain builder = new X509Chain();
			// Revocation is not checked, and the message's own certificates serve as the extra
			// store for intermediates.
			builder.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			foreach (CertificateWrapper included in owner.Certificates)
			{
				builder.ChainPolicy.ExtraStore.Add(included.Certificate);
			}
			builder.Build(certificate.Certificate);
			CertificateVerificationStatus status = CertificateVerificationStatus.NoError;
			foreach (X509ChainStatus element in builder.ChainStatus)
			{
				// Every status flag of the chain is ORed together and carried over by its numeric
				// value.
				status |= (CertificateVerificationStatus)element.Status;
			}
			return new CertificateVerificationResult(status);
		}

		/// <summary>
		/// Adds the signer's certificate chain, without its root, to the message's certificates.
		/// </summary>
		public void AddCertificates(CertificateCollection certificates, CertificateIncludeOption option)
		{
			if (certificate == null)
			{
				return;
			}
			if (chain == null)
			{
				chain = CertificateChain.BuildFrom(certificate, null);
			}
			// The last certificate, taken as the root, is left out. A chain of 3 adds 2 and a
			// chain of 2 adds 1. A chain of 1 still adds its only certificate.
			int count = chain.Count > 1 ? chain.Count - 1 : 1;
			for (int i = 0; i < count; i++)
			{
				bool present = false;
				foreach (CertificateWrapper included in certificates)
				{
					// Certificates are matched by their encoded bytes, so one already in the
					// collection is not added twice.
					present |= AsnInteger.AreEqual(included.Value, chain[i].Value);
				}
				if (!present)
				{
					certificates.Add(chain[i]);
				}
			}
		}

		void IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
		}

		/// <summary>
		/// version, sid (issuer and serial, or [0] key identifier), digestAlgorithm,
		/// [0] signedAttrs, signatureAlgorithm, signature, [1] unsignedAttrs.
		/// </summary>
		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			if (index == 0)
			{
				// The version is parsed into a throwaway object, and Encode recomputes it from the
				// identifier.
				return new AsnInteger();
			}
			// Before the identifier is known, index 0x10000 means the key-identifier form. After
			// that, the same index means the signed attributes.
			if (signerId == null)
			{
				switch (index)
				{
					case 1:
						signerId = new SubjectIdentifier(SubjectIdentifierType.IssuerAndSerialNumber);
						return signerId.GetElement();
					case 0x10000:
						signerId = new SubjectIdentifier(SubjectIdentifierType.SubjectKeyIdentifier);
						return signerId.GetElement();
					default:
						return null;
				}
			}
			switch (index)
			{
				// The two indexes take the [0] signed and [1] unsigned attributes, which the
				// SignerInfo layout places outside the untagged sequence.
				case 0x10000:
					signedAttributesRead = new AsnRawElement();
					return signedAttributesRead;
				case 0x10001:
					return new AsnImplicitTaggedValue(unsignedAttributes, 1, AsnTag.SetOf);
			}
			// With issuer and serial the digest algorithm arrives as index 2, and 2 - 2 gives case
			// 0. The signature algorithm then arrives as 3, which gives case 1, and the signature
			// as 4, which gives case 2. With the key identifier each index is one lower and 1 is
			// subtracted instead.
			switch (index - (signerId.Type == SubjectIdentifierType.IssuerAndSerialNumber ? 2 : 1))
			{
				case 0:
					digestAlgorithm = new PkcsAlgorithmIdentifier();
					return digestAlgorithm;
				case 1:
					signatureAlgorithm = new PkcsAlgorithmIdentifier();
					return signatureAlgorithm;
				case 2:
					signature = new AsnOctetString();
					return signature;
				default:
					return null;
			}
		}

		void IAsnSerializable.Decode(byte[] data, int offset, int count)
		{
		}

		/// <summary>
		/// The signed attributes are kept as read: their encoding, with the SET tag for [0], is
		/// what was signed.
		/// </summary>
		void IAsnSerializable.ProcessElements()
		{
			// Signed attributes are optional, so they are not required here.
			if (signerId == null || digestAlgorithm == null || signatureAlgorithm == null || signature == null)
			{
				throw new CryptographicException("Signer info is incomplete.");
			}
			if (signedAttributesRead != null)
			{
				// The array is copied before its first byte is changed to 0x31, the SET OF tag.
				// The signature covers the attributes encoded as a SET, not with their [0] tag.
				signedAttributesEncoding = (byte[])signedAttributesRead.Value.Clone();
				signedAttributesEncoding[0] = 0x31;
				signedAttributes = new SetOfSignerAttributes();
				AsnSerializer.Deserialize(signedAttributes, signedAttributesEncoding);
				// Cleared so the raw form is not processed again.
				signedAttributesRead = null;
			}
		}

		void IAsnSerializable.Encode(AsnEncodingContext writer)
		{
			ArrayList elements = new ArrayList();
			elements.Add(new AsnInteger(Version));
			elements.Add(signerId.GetElement());
			elements.Add(digestAlgorithm);
			if (signedAttributesEncoding != null)
			{
				// The stored bytes are written back under the implicit [0] tag, leaving the signed
				// content unchanged.
				elements.Add(new AsnImplicitTaggedValue(new AsnRawElement(signedAttributesEncoding), 0, AsnTag.SetOf));
			}
			elements.Add(signatureAlgorithm);
			elements.Add(signature);
			// An empty unsigned attribute set is left out of the encoding entirely.
			if (unsignedAttributes.Count > 0)
			{
				elements.Add(new AsnImplicitTaggedValue(unsignedAttributes, 1, AsnTag.SetOf));
			}
			writer.EncodeValues(AsnTag.Sequence, elements);
		}
	}
}
