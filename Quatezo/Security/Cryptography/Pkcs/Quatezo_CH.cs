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
	/// SignerInfo: one signer of a signed message (Quatezo_AH), its certificate, digest and
	/// signature algorithms, signed attributes and signature.
	/// </summary>
	internal class Quatezo_CH : Quatezo_GB
	{
		private const string ContentTypeAttribute = "1.2.840.113549.1.9.3";
		private const string MessageDigestAttribute = "1.2.840.113549.1.9.4";
		private const string SigningTimeAttribute = "1.2.840.113549.1.9.5";
		private const string CapabilitiesAttribute = "1.2.840.113549.1.9.15";

		private Quatezo_AH owner;
		private Quatezo_MH signerId;
		private Quatezo_SE digestAlgorithm;
		private Quatezo_DB signedAttributesRead;
		private SetOfSignerAttributes signedAttributes;
		private byte[] signedAttributesEncoding;
		private Quatezo_SE signatureAlgorithm;
		private Quatezo_RB signature;
		private SetOfSignerAttributes unsignedAttributes = new SetOfSignerAttributes();
		private Quatezo_XB certificate;
		private Quatezo_CC chain;

		/// <summary>
		/// For the decoder.
		/// </summary>
		internal Quatezo_CH()
		{
		}

		/// <summary>
		/// A signer by the certificate (named by issuer and serial number) with the hash. Its
		/// private key is the certificate's, or that of the same certificate in a store.
		/// </summary>
		public Quatezo_CH(Quatezo_XB certificate, HashAlgorithmType hashAlgorithm)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}
			this.certificate = certificate;
			signerId = new Quatezo_MH(new Quatezo_LH(certificate.Quatezo_R5C(), certificate.Quatezo_L6C()));
			digestAlgorithm = new Quatezo_SE(Quatezo_SE.GetDigestOid(hashAlgorithm));
		}

		/// <summary>
		/// The signer's certificate, or null when it was not found.
		/// </summary>
		public Quatezo_XB Quatezo_XB
		{
			get { return certificate; }
		}

		public bool Quatezo_CFE
		{
			get { return signature != null; }
		}

		public int Quatezo_G8D
		{
			get { return signerId.Quatezo_JAA == Quatezo_QH.C ? 3 : 1; }
		}

		public void Quatezo_D8D(Quatezo_AH message)
		{
			owner = message;
		}

		/// <summary>
		/// Looks the signer's certificate up.
		/// </summary>
		public void Quatezo_N7D(Quatezo_OC extraStore, Quatezo_AG resolver)
		{
			if (resolver == null)
			{
				return;
			}
			Quatezo_CC found = resolver.Quatezo_Z2B(signerId, extraStore);
			if (found != null && found.Quatezo_Z9C > 0)
			{
				chain = found;
				certificate = found[0];
			}
		}

		public bool Quatezo_MFE(Quatezo_SE digest)
		{
			return digestAlgorithm.Quatezo_U4C.Quatezo_J1C == digest.Quatezo_U4C.Quatezo_J1C;
		}

		public Quatezo_CH Quatezo_K1C(Quatezo_AH message)
		{
			Quatezo_CH copy = (Quatezo_CH)MemberwiseClone();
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
				copy.Quatezo_L5C(attribute.Quatezo_K1C());
			}
			return copy;
		}

		/// <summary>
		/// Signs the message's content: the signed attributes (content type, signing time, message
		/// digest, S/MIME capabilities) are made and signed with the private key.
		/// </summary>
		public void Quatezo_SBD(Quatezo_HH options)
		{
			if (owner == null)
			{
				throw new CryptographicException("The signer is not part of a message.");
			}
			Quatezo_XB signer = FindPrivateKey();
			HashAlgorithmType hashAlgorithm = digestAlgorithm.Quatezo_ACD();
			byte[] digest = owner.Quatezo_EFE(digestAlgorithm);

			signedAttributes = new SetOfSignerAttributes();
			AddAttribute(ContentTypeAttribute, new Quatezo_RG(owner.Quatezo_M6D));
			DateTime now = DateTime.UtcNow;
			AddAttribute(SigningTimeAttribute, now.Year < 2050
				? new Quatezo_PB(Quatezo_FB.Q, Encoding.ASCII.GetBytes(now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z"))
				: new Quatezo_PB(Quatezo_FB.R, Encoding.ASCII.GetBytes(now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z")));
			AddAttribute(MessageDigestAttribute, new Quatezo_RB(digest, false));
			AddAttribute(CapabilitiesAttribute, Capabilities());
			signedAttributesEncoding = Quatezo_LB.Quatezo_U2C(signedAttributes);

			byte[] hash = digestAlgorithm.Quatezo_R2D().ComputeHash(signedAttributesEncoding);
			Quatezo_ZB keyAlgorithm = signer.Quatezo_ZB;
			byte[] value = Quatezo_BG.Quatezo_TBD(signer.Quatezo_G8C(hash, hashAlgorithm, owner.Quatezo_O7D), keyAlgorithm);
			if (keyAlgorithm == Quatezo_ZB.C)
			{
				signatureAlgorithm = new Quatezo_SE(new Quatezo_GE(hashAlgorithm == HashAlgorithmType.SHA256 ? "2.16.840.1.101.3.4.3.2" : "1.2.840.10040.4.3"));
			}
			else
			{
				signatureAlgorithm = new Quatezo_SE(new Quatezo_GE("1.2.840.113549.1.1.1"), new byte[] { 5, 0 });
			}
			signature = new Quatezo_RB(value, false);
			certificate = signer;
		}

		/// <summary>
		/// The certificate if it has its private key, else the same certificate from the stores
		/// the message's resolver searches.
		/// </summary>
		private Quatezo_XB FindPrivateKey()
		{
			if (certificate != null && certificate.HasPrivateKey)
			{
				return certificate;
			}
			if (owner.Quatezo_M7D != null)
			{
				Quatezo_CC found = owner.Quatezo_M7D.Quatezo_Z2B(signerId, null);
				if (found != null && found.Quatezo_Z9C > 0 && found[0].HasPrivateKey)
				{
					chain = found;
					return found[0];
				}
			}
			throw new CryptographicException("The private key of the signer's certificate was not found.");
		}

		private void AddAttribute(string oid, Quatezo_GB value)
		{
			signedAttributes.Quatezo_L5C(new SignerAttribute(new Quatezo_GE(oid), Quatezo_LB.Quatezo_U2C(value)));
		}

		/// <summary>
		/// The content-encryption algorithms this side reads, strongest first.
		/// </summary>
		private static Quatezo_IH Capabilities()
		{
			Quatezo_IH capabilities = new Quatezo_IH();
			capabilities.Quatezo_L5C(new SecureMimeCapability(new Quatezo_GE("2.16.840.1.101.3.4.1.42")));
			capabilities.Quatezo_L5C(new SecureMimeCapability(new Quatezo_GE("2.16.840.1.101.3.4.1.22")));
			capabilities.Quatezo_L5C(new SecureMimeCapability(new Quatezo_GE("2.16.840.1.101.3.4.1.2")));
			capabilities.Quatezo_L5C(new SecureMimeCapability(new Quatezo_GE("1.2.840.113549.3.7")));
			capabilities.Quatezo_L5C(new SecureMimeCapability(new Quatezo_GE("1.2.840.113549.3.2"), Quatezo_LB.Quatezo_U2C(new Quatezo_NB(128))));
			capabilities.Quatezo_L5C(new SecureMimeCapability(new Quatezo_GE("1.2.840.113549.3.2"), Quatezo_LB.Quatezo_U2C(new Quatezo_NB(64))));
			capabilities.Quatezo_L5C(new SecureMimeCapability(new Quatezo_GE("1.3.14.3.2.7")));
			capabilities.Quatezo_L5C(new SecureMimeCapability(new Quatezo_GE("1.2.840.113549.3.2"), Quatezo_LB.Quatezo_U2C(new Quatezo_NB(40))));
			return capabilities;
		}

		/// <summary>
		/// Checks the signature over the message's content and, unless told not to, the signer's
		/// certificate chain.
		/// </summary>
		public Quatezo_GH Quatezo_Q9C(bool verifySignatureOnly, Quatezo_MK options)
		{
			Quatezo_GH result = new Quatezo_GH();
			if (certificate == null)
			{
				result.Quatezo_HGE(SignatureValidationStatus.CertificateNotFound);
				return result;
			}
			if (!VerifySignature())
			{
				result.Quatezo_HGE(SignatureValidationStatus.SignatureNotValid);
			}
			if (!verifySignatureOnly)
			{
				result.Quatezo_QGE(VerifyCertificate());
			}
			return result;
		}

		private bool VerifySignature()
		{
			byte[] digest = owner.Quatezo_EFE(digestAlgorithm);
			if (digest == null)
			{
				return false;
			}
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
				Quatezo_RB digestValue = new Quatezo_RB();
				Quatezo_JB.Quatezo_A2C(digestValue, messageDigest.Value);
				Quatezo_RG type = new Quatezo_RG();
				Quatezo_JB.Quatezo_A2C(type, contentType.Value);
				if (!Quatezo_NB.Quatezo_E3C(digestValue.Quatezo_J1C, digest) || type.Quatezo_U4C.Quatezo_J1C != owner.Quatezo_M6D.Quatezo_J1C)
				{
					return false;
				}
				signedHash = digestAlgorithm.Quatezo_R2D().ComputeHash(signedAttributesEncoding);
			}
			Quatezo_ZB keyAlgorithm = certificate.Quatezo_ZB;
			try
			{
				return certificate.Quatezo_U7C(signedHash, digestAlgorithm.Quatezo_ACD(), Quatezo_BG.Quatezo_X8D(signature.Quatezo_J1C, keyAlgorithm));
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		/// <summary>
		/// Builds the chain of the signer's certificate, with the message's certificates at hand.
		/// </summary>
		private Quatezo_KK VerifyCertificate()
		{
			X509Chain builder = new X509Chain();
			builder.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			foreach (Quatezo_XB included in owner.Quatezo_HAD)
			{
				builder.ChainPolicy.ExtraStore.Add(included.Certificate);
			}
			builder.Build(certificate.Certificate);
			CertificateVerificationStatus status = CertificateVerificationStatus.NoError;
			foreach (X509ChainStatus element in builder.ChainStatus)
			{
				status |= (CertificateVerificationStatus)element.Status;
			}
			return new Quatezo_KK(status);
		}

		/// <summary>
		/// Adds the signer's certificate chain, without its root, to the message's certificates.
		/// </summary>
		public void Quatezo_JFE(Quatezo_EC certificates, Quatezo_BH option)
		{
			if (certificate == null)
			{
				return;
			}
			if (chain == null)
			{
				chain = Quatezo_CC.Quatezo_DAD(certificate, null);
			}
			int count = chain.Quatezo_Z9C > 1 ? chain.Quatezo_Z9C - 1 : 1;
			for (int i = 0; i < count; i++)
			{
				bool present = false;
				foreach (Quatezo_XB included in certificates)
				{
					present |= Quatezo_NB.Quatezo_E3C(included.Quatezo_J1C, chain[i].Quatezo_J1C);
				}
				if (!present)
				{
					certificates.Quatezo_L5C(chain[i]);
				}
			}
		}

		void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
		{
			Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
		}

		/// <summary>
		/// version, sid (issuer and serial, or [0] key identifier), digestAlgorithm,
		/// [0] signedAttrs, signatureAlgorithm, signature, [1] unsignedAttrs.
		/// </summary>
		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
		{
			if (index == 0)
			{
				return new Quatezo_NB();
			}
			if (signerId == null)
			{
				switch (index)
				{
					case 1:
						signerId = new Quatezo_MH(Quatezo_QH.B);
						return signerId.Quatezo_EEE();
					case 0x10000:
						signerId = new Quatezo_MH(Quatezo_QH.C);
						return signerId.Quatezo_EEE();
					default:
						return null;
				}
			}
			switch (index)
			{
				case 0x10000:
					signedAttributesRead = new Quatezo_DB();
					return signedAttributesRead;
				case 0x10001:
					return new Quatezo_BB(unsignedAttributes, 1, Quatezo_FB.L);
			}
			switch (index - (signerId.Quatezo_JAA == Quatezo_QH.B ? 2 : 1))
			{
				case 0:
					digestAlgorithm = new Quatezo_SE();
					return digestAlgorithm;
				case 1:
					signatureAlgorithm = new Quatezo_SE();
					return signatureAlgorithm;
				case 2:
					signature = new Quatezo_RB();
					return signature;
				default:
					return null;
			}
		}

		void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
		{
		}

		/// <summary>
		/// The signed attributes are kept as read: their encoding, with the SET tag for [0], is
		/// what was signed.
		/// </summary>
		void Quatezo_GB.Quatezo_I2B()
		{
			if (signerId == null || digestAlgorithm == null || signatureAlgorithm == null || signature == null)
			{
				throw new CryptographicException("Signer info is incomplete.");
			}
			if (signedAttributesRead != null)
			{
				signedAttributesEncoding = (byte[])signedAttributesRead.Quatezo_J1C.Clone();
				signedAttributesEncoding[0] = 0x31;
				signedAttributes = new SetOfSignerAttributes();
				Quatezo_JB.Quatezo_A2C(signedAttributes, signedAttributesEncoding);
				signedAttributesRead = null;
			}
		}

		void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
		{
			ArrayList elements = new ArrayList();
			elements.Add(new Quatezo_NB(Quatezo_G8D));
			elements.Add(signerId.Quatezo_EEE());
			elements.Add(digestAlgorithm);
			if (signedAttributesEncoding != null)
			{
				elements.Add(new Quatezo_BB(new Quatezo_DB(signedAttributesEncoding), 0, Quatezo_FB.L));
			}
			elements.Add(signatureAlgorithm);
			elements.Add(signature);
			if (unsignedAttributes.Count > 0)
			{
				elements.Add(new Quatezo_BB(unsignedAttributes, 1, Quatezo_FB.L));
			}
			writer.Quatezo_R2C(Quatezo_FB.M, elements);
		}
	}
}
