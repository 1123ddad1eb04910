/*
 * Builds or reads a signed certificate made of three parts: the encoded to-be-signed bytes, a
 * signature algorithm, and a signature value. The building constructor fills a
 * CertificateParseInfo with names, key, validity and extensions, encodes it, signs those exact
 * bytes, and keeps both the bytes and the signature. The byte[] constructor deserializes the three
 * outer parts by position. ProcessElements then requires all three, decodes the to-be-signed bytes
 * into _parseInfo, and demands that the outer and inner algorithm encodings match. The accessors
 * read from _parseInfo. CertificateValidityPeriod and ObjectIdentifierSequence are helper ASN.1
 * types with the same parse and encode pattern.
 */
using System;
using Quatezo.Security.Certificates;
namespace Quatezo.Security.Cms
{
	/// <summary>
	/// Represents a certificate in a signed message.
	/// </summary>
	internal class SignerCertificate
		: IAsnSerializable
	{
		/// <summary>
		/// These bytes are what Encode writes. Editing _parseInfo afterwards, for example through
		/// Extensions, does not change the encoded certificate.
		/// </summary>
		private CRYPT_OBJID_BLOB _tbsCertificate;	// SEQUENCE
		private AlgorithmIdentifier _signatureAlgorithm;	// SEQUENCE
		private EncodedCryptBits _signatureValue;

		/// <summary>
		/// Decoded view of the to-be-signed part. It is set by the building constructor, or by
		/// ProcessElements after parsing.
		/// </summary>
		private CertificateParseInfo _parseInfo;

		internal SignerCertificate(
			SignerBase signer,
			DistinguishedName issuer,
			byte[] serialNumber,
			DistinguishedName subject,
			SubjectPublicKeyInfo subjectPublicKeyInfo,
			CertificateExtensions extensions,
			DateTime notBefore,
			DateTime notAfter)
		{
			// DSA gets an algorithm identifier with no parameters. Every other key algorithm gets
			// an ASN.1 NULL parameter.
			if (signer.KeyAlgorithm == KeyAlgorithm.DSA)
			{
				_signatureAlgorithm = new AlgorithmIdentifier(
					signer.SignatureAlgorithm);
			}
			else
			{
				_signatureAlgorithm = new AlgorithmIdentifier(
					signer.SignatureAlgorithm,
					new AsnNull().GetValue());
			}

			// The same AlgorithmIdentifier instance goes inside the to-be-signed data, so the
			// outer and inner encodings agree. ProcessElements checks exactly this when the
			// certificate is read back.
			_parseInfo = new CertificateParseInfo(
				issuer,
				serialNumber,
				subject,
				subjectPublicKeyInfo,
				_signatureAlgorithm,
				new CertificateValidityPeriod(
					notBefore,
					notAfter));
			// Extensions must be in _parseInfo before the encoding below, because the signed bytes
			// are produced only once.
			foreach (CertificateExtension extension in extensions)
			{
				_parseInfo.Extensions.Add(extension);
			}

			{
				byte[] data = InternalDataSignificantForSigning();

				{
					// The signer works on the encoded to-be-signed bytes. The result is then
					// reformatted according to the key algorithm before being stored.
					byte[] signatureValue = signer.Sign(data);

					signatureValue = SignatureUtility.FormatSignature(signatureValue, signer.KeyAlgorithm);

					{
						// The stored bytes are the same array that was signed, so the signature
						// covers exactly what Encode later writes.
						_tbsCertificate = new CRYPT_OBJID_BLOB(data);
						_signatureValue = new EncodedCryptBits(signatureValue, 0);
					}
				}
			}
		}

		/// <summary>
		/// Returns the encoded certificate data that is signed by the issuer.
		/// </summary>
		internal byte[] InternalDataSignificantForSigning()
		{
			// Encodes only _parseInfo. Flush is called before ToArray so that everything the
			// context wrote is in the stream when it is read.
			System.IO.MemoryStream output = new System.IO.MemoryStream();
			{
				AsnEncodingContext context =
					new AsnEncodingContext(output);

				context.StartMarking();
				{
					context.Encode(_parseInfo);
				}
				context.StopMarking();
				context.Flush();
			}

			return output.ToArray();
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="encodedCertificate">Encoded representation of the certificate.</param>
		public SignerCertificate(byte[] encodedCertificate)
		{
			// The serializer calls back into Parse, GetElementToParse and ProcessElements.
			// _parseInfo exists only if ProcessElements completes without throwing.
			AsnSerializer.Deserialize(this, encodedCertificate);
		}

		/// <summary>
		/// Gets encoded digital signature computed over the certificate by the issuer.
		/// </summary>
		public byte[] Signature
		{
			get { return _signatureValue.Value; }
		}

		/// <summary>
		/// Gets the digital signature algorithm used to sign the certificate.
		/// </summary>
		public AlgorithmIdentifier SignatureAlgorithm
		{
			get { return _signatureAlgorithm; }
		}

		/// <summary>
		/// Gets the issuer of the certificate.
		/// </summary>
		public DistinguishedName Issuer
		{
			get { return _parseInfo.Issuer; }
		}

		/// <summary>
		/// Gets the subject of the certificate.
		/// </summary>
		public DistinguishedName Subject
		{
			get { return _parseInfo.Subject; }
		}

		/// <summary>
		/// Gets the algorithm of the public key of the certificate subject.
		/// </summary>
		public AlgorithmIdentifier PublicKeyAlgorithm
		{
			get { return _parseInfo.SubjectPublicKeyInfo.Algorithm; }
		}

		/// <summary>
		/// Gets the encoded public key of the certificate subject.
		/// </summary>
		public byte[] GetEncodedKey()
		{
			return _parseInfo.SubjectPublicKeyInfo.GetEncodedKey();
		}

		/// <summary>
		/// Gets the effective date of the certificate.
		/// </summary>
		public DateTime NotBeforeUTC
		{
			get { return _parseInfo.CertificateValidityPeriod.NotBeforeUTC; }
		}

		/// <summary>
		/// Gets the expiration date of the certificate.
		/// </summary>
		public DateTime NotAfterUTC
		{
			get { return _parseInfo.CertificateValidityPeriod.NotAfterUTC; }
		}

		/// <summary>
		/// Gets a collection of <see cref="CertificateExtension"/> objects.
		/// </summary>
		public CertificateExtensions Extensions
		{
			get { return _parseInfo.Extensions; }
		}

		void IAsnSerializable.Parse(AsnTag tag, bool popTagValue, int parsingMetaID)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, popTagValue);
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool popTagValue, int parsingMetaID)
		{
			// Positions 0, 1 and 2 are the to-be-signed bytes, the algorithm and the signature
			// value. Any other position returns null.
			switch (parsingMetaID)
			{
				case 0:
					_tbsCertificate = new CRYPT_OBJID_BLOB();
					return _tbsCertificate;
				case 1:
					_signatureAlgorithm = new AlgorithmIdentifier();
					return _signatureAlgorithm;
				case 2:
					_signatureValue = new EncodedCryptBits();
					return _signatureValue;
			}

			return null;
		}

		void IAsnSerializable.Decode(byte[] encoded, int index, int length)
		{ }

		void IAsnSerializable.ProcessElements()
		{
			if (_tbsCertificate == null)
			{
				throw new System.Security.Cryptography.CryptographicException(
					"TBSCertificate not found in certificate.");
			}

			if (_signatureAlgorithm == null)
			{
				throw new System.Security.Cryptography.CryptographicException(
					"Signature algorithm not found in certificate.");
			}

			if (_signatureValue == null)
			{
				throw new System.Security.Cryptography.CryptographicException(
					"Signature not found in certificate.");
			}

			// The inner structure is decoded from the stored raw bytes, not from the outer
			// elements.
			_parseInfo = new CertificateParseInfo();

			AsnSerializer.Deserialize(_parseInfo, _tbsCertificate.Value);
			
			// Both identifiers are re-encoded and compared as bytes. For example, an outer
			// identifier with a NULL parameter against an inner one without parameters gives
			// different bytes and throws.
			byte[] signatureAlg1 = AsnEncodingContext.GetEncoded(_signatureAlgorithm);
			byte[] signatureAlg2 = AsnEncodingContext.GetEncoded(_parseInfo.SignatureAlgorithmIdentifier);

			if (!ArrayUtility.WellKnownAreEqual(signatureAlg1, signatureAlg2))
			{
				throw new System.Security.Cryptography.CryptographicException(
					"Signature algorithms do not match.");
			}
		}

		void IAsnSerializable.Encode(AsnEncodingContext encodingContext)
		{
			AsnEncodingContext context = encodingContext;
			// Writes the stored to-be-signed bytes unchanged instead of re-encoding _parseInfo.
			context.EncodeValues(
				_tbsCertificate,
				_signatureAlgorithm,
				_signatureValue);
		}
	}

	/// <summary>
	/// Effective and expiration dates, parsed in that order as elements 0 and 1. ProcessElements
	/// throws if either one is missing.
	/// </summary>
	internal class CertificateValidityPeriod
		: IAsnSerializable
	{
		private CertificateDate _notBefore;
		private CertificateDate _notAfter;

		internal CertificateValidityPeriod()
		{ }

		internal CertificateValidityPeriod(
			DateTime notBeforeUTC,
			DateTime notAfterUTC)
		{
			// Both values are expected in UTC and are read back through NotBeforeUTC and
			// NotAfterUTC.
			_notBefore = new CertificateDate(notBeforeUTC);
			_notAfter = new CertificateDate(notAfterUTC);
		}

		public DateTime NotBeforeUTC
		{
			get { return _notBefore.GetDateTime(); }
		}

		public DateTime NotAfterUTC
		{
			get { return _notAfter.GetDateTime(); }
		}

		void IAsnSerializable.Parse(AsnTag tag, bool popTagValue, int parsingMetaID)
		{
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, popTagValue);
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool popTagValue, int parsingMetaID)
		{
			switch (parsingMetaID)
			{
				case 0:
					_notBefore = new CertificateDate();
					return _notBefore;
				case 1:
					_notAfter = new CertificateDate();
					return _notAfter;
			}

			return null;
		}

		void IAsnSerializable.Decode(byte[] encoded, int index, int length)
		{ }

		void IAsnSerializable.ProcessElements()
		{
			if (_notBefore == null)
			{
				throw new System.Security.Cryptography.CryptographicException(
					"Effective date not found in certificate.");
			}

			if (_notAfter == null)
			{
				throw new System.Security.Cryptography.CryptographicException(
					"Expiration date not found in certificate.");
			}
		}

		void IAsnSerializable.Encode(AsnEncodingContext encodingContext)
		{
			AsnEncodingContext context = encodingContext;

			context.EncodeValues(
				_notBefore,
				_notAfter);
		}
	}

	/// <summary>
	/// Represents a sequence of object identifiers.
	/// </summary>
	internal class ObjectIdentifierSequence
		: SetOf
		, IAsnSerializable
	{
		/// <summary>
		/// A SEQUENCE of object identifiers. Each parsed element is appended as a new
		/// AsnObjectIdentifier, and the indexer returns the wrapped PkcsObjectIdentifier.
		/// </summary>
		internal ObjectIdentifierSequence()
			: base(AsnTag.Sequence)
		{
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool popTagValue, int parsingMetaID)
		{
			IAsnSerializable elementToParse = new AsnObjectIdentifier();

			base.Add(elementToParse);

			return elementToParse;
		}

		/// <summary>
		/// Gets or sets the object identifier at the specified index.
		/// </summary>
		public new PkcsObjectIdentifier this[int index]
		{
			get { return ((AsnObjectIdentifier)base[index]).Oid; }
			set
			{
				// Null is rejected before wrapping, so every stored element always carries an
				// identifier.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				base[index] = new AsnObjectIdentifier(value);
			}
		}

		/// <summary>
		/// Adds an object identifier to the sequence.
		/// </summary>
		public void Add(PkcsObjectIdentifier oid)
		{
			if (oid == null)
			{
				throw new ArgumentNullException("oid");
			}

			base.Add(new AsnObjectIdentifier(oid));
		}
	}
}
