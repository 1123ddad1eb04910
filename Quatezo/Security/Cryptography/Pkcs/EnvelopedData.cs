/*
 * Holds an enveloped message: recipients, originator certificates and CRLs, unprotected
 * attributes, and an encrypted content info whose payload holds plaintext or ciphertext depending
 * on isEncrypted. Construction or Decode fills the fields. Encrypt and Decrypt transform the
 * payload in place, using a symmetric key taken from the cached key or from the recipients, or
 * using the native CryptEncryptMessage and CryptDecryptMessage calls on the GOST path. Encoding
 * and parsing go through outerContentInfo, which wraps this instance and drives the
 * IAsnSerializable callbacks: Parse, then GetElementToParse per element, then ProcessElements. An
 * unencrypted message keeps that state in the encoding by storing its version as -1 - version.
 */
namespace Quatezo.Security.Cryptography.Pkcs {
	using System;
	using System.Collections;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Permissions;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;
	using Quatezo.Security.Certificates;
	using Quatezo.Security.Cryptography.X509Certificates;
	using Quatezo.Security.Cms;

    [Serializable]
    internal class /* EnvelopedCms */ EnvelopedData : /* AsnEncodedData */ IAsnSerializable, ISerializable
    {
	    /// <summary>
	    /// While the message is unencrypted, the encoded form stores this as -1 - version; Encode
	    /// writes it that way and ProcessElements turns it back.
	    /// </summary>
	    private AsnInteger /* int */ version;
	    private OriginatorInfo /* OriginatorInfo */ originatorInfo;
	    private RecipientInfoCollection /* RecipientInfoCollection */ recipientInfos;
	    private EncryptedContentInfo /* EncryptedContentInfo */ encryptedContentInfo;
	    private PkcsAlgorithmIdentifier contentEncryptionAlgorithm;
		private SetOfSignerAttributes /* AttributeCollection */ unprotectedAttributes;

	    /// <summary>
	    /// Cached content-encryption key. The constructor sets it from a freshly generated
	    /// algorithm, or the first recipient able to decrypt it supplies it. Reset clears it.
	    /// </summary>
	    private byte[] key;
	    /// <summary>
	    /// Tells whether encryptedContentInfo.EncryptedContent currently holds ciphertext. Encrypt
	    /// and Decrypt flip it, and the sign of the encoded version carries it.
	    /// </summary>
	    private bool isEncrypted;
		/// <summary>
		/// Lazily built view of the content. It is set to null whenever the payload changes, so
		/// ContentInfo rebuilds it from the current bytes.
		/// </summary>
		private ContentInfo decryptedContent;
		private OuterContentInfo outerContentInfo;
		private ICertificateResolver certificateResolver;
		/// <summary>
		/// Passed to each recipient when it decrypts the key, and turned into a native flag by
		/// DecryptGost.
		/// </summary>
		private bool silent;

	    public EnvelopedData()
	        : this(null, null) {
	    }

	    public EnvelopedData(ContentInfo content)
	        : this(content, new PkcsObjectIdentifier("1.2.840.113549.3.7"))
	    {
	    }

	    public EnvelopedData(ContentInfo content, PkcsObjectIdentifier encryptionAlgorithm)
	        : this(content, encryptionAlgorithm, 0)
	    {
	    }

	    /// <summary>
	    /// Reset runs before the content is assigned, so its clearing of the key and content does
	    /// not undo the steps below. A null content becomes an empty byte payload, and a null
	    /// algorithm falls back to the same identifier the one-argument constructor uses. The key
	    /// is read from the generated algorithm before Clear wipes that algorithm. The new message
	    /// starts unencrypted, with the plaintext held in the encrypted content info.
	    /// </summary>
	    public EnvelopedData(ContentInfo content, PkcsObjectIdentifier encryptionAlgorithm, int keyLength) {
	        silent = true;
	        certificateResolver = CertificateResolverFactory.Default;
		    
	        Reset();

	        if (content == null)
	            content = new ContentInfo(new byte[0]);

	        if (encryptionAlgorithm == null)
	            encryptionAlgorithm = new PkcsObjectIdentifier("1.2.840.113549.3.7");

		    SymmetricAlgorithm algorithm;
		    Quatezo.Security.Cryptography.Pkcs.PkcsAlgorithmIdentifier algorithmIdentifier;
		    Quatezo.Security.Cryptography.Pkcs.PkcsAlgorithmIdentifier.CreateContentEncryptionAlgorithm(encryptionAlgorithm, keyLength, out algorithm, out algorithmIdentifier);

	        if (algorithm != null) {
	            key = algorithm.Key;
	            algorithm.Clear();
	        }

	        decryptedContent = content;
	        encryptedContentInfo = new Quatezo.Security.Cryptography.Pkcs.EncryptedContentInfo(decryptedContent, algorithmIdentifier);
	    }

	    /// <summary>
	    /// The parameterless constructor supplies defaults and the silent flag is restored. Decode
	    /// then replaces all message state from the stored bytes through Reset.
	    /// </summary>
	    private EnvelopedData(SerializationInfo info, StreamingContext context) : this() {
		    silent = info.GetBoolean("silent");

		    Byte[] data = (Byte[])info.GetValue("data", typeof(Byte[]));
		    new System.IO.MemoryStream(data, false);
		    Decode(data);
	    }

        [SecurityCritical]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("silent", silent);

			System.IO.MemoryStream stream = new System.IO.MemoryStream();
		    AsnEncodingContext writer = new AsnEncodingContext(stream);
			writer.Encode(outerContentInfo);
			writer.Flush();
		    Byte[] data = stream.ToArray();

		    info.AddValue("data", data);
        }

        /// <summary>
        /// Old recipients are detached from this owner first, because the collection is replaced.
        /// Everything returns to an empty, unencrypted message whose outer wrapper has the
        /// enveloped content type. The resolver and the silent flag are kept.
        /// </summary>
        private void Reset()
		{
			if (recipientInfos != null) {
				for (int i = 0; i < recipientInfos.Count; i++) {
					((RecipientInfo)recipientInfos[i]).SetOwner(null);
				}
			}
			
			version = new AsnInteger(0);
			originatorInfo = new OriginatorInfo();
			recipientInfos = new RecipientInfoCollection(this);
			encryptedContentInfo = null;
			contentEncryptionAlgorithm = null;
			unprotectedAttributes = new SetOfSignerAttributes();
			key = null;
			isEncrypted = false;
			decryptedContent = null;
			
			outerContentInfo = new OuterContentInfo(this, new PkcsObjectIdentifier("1.2.840.113549.1.7.3"));
		}
		
		public EnvelopedData Clone() /* Clone */
		{
			return new EnvelopedData(this);
		}

		/// <summary>
		/// Recipients, the encrypted content info and the attributes are duplicated through Clone,
		/// DeepCopy and Copy, and the key array is cloned. Certificate and CRL objects are added to
		/// new collections, and the resolver is shared. decryptedContent is not carried over, so
		/// ContentInfo rebuilds it from the copied payload.
		/// </summary>
		private EnvelopedData(EnvelopedData source)
		{
			version = new AsnInteger(0);
			outerContentInfo = new OuterContentInfo(this, new PkcsObjectIdentifier("1.2.840.113549.1.7.3"));
			originatorInfo = new OriginatorInfo();
			foreach (Quatezo.Security.Certificates.CertificateWrapper certificate in source.originatorInfo.Certificates) {
				originatorInfo.Certificates.Add(certificate);
			}
			foreach (RevocationList crl in source.originatorInfo.Crls) {
				originatorInfo.Crls.Add(crl);
			}
			recipientInfos = new RecipientInfoCollection(this);
			foreach (RecipientInfo recipient in source.recipientInfos) {
				recipientInfos.Add(recipient.Clone());
			}
	        if (source.encryptedContentInfo != null)
	            encryptedContentInfo = source.encryptedContentInfo.DeepCopy();
			unprotectedAttributes = new SetOfSignerAttributes();
			foreach (SignerAttribute attribute in source.unprotectedAttributes) {
                unprotectedAttributes.Add((IAsnSerializable)attribute.Copy());
			}
			if (source.key != null)
				key = (byte[])source.key.Clone();
			isEncrypted = source.isEncrypted;
			certificateResolver = source.certificateResolver;
			silent = source.silent;
		}

	    /// <summary>
	    /// Changing the resolver re-resolves every recipient certificate against a temporary store
	    /// built from the originator certificates. Assigning the same instance returns early.
	    /// </summary>
	    public ICertificateResolver CertificateResolver
	    {
	        get { return certificateResolver; }
	        set
	        {
				if (certificateResolver == value) {
					return;
				}
	            certificateResolver = value;

				using (Quatezo.Security.Certificates.CertificateStore store = new CertificateStore(originatorInfo.Certificates)) {
					foreach (RecipientInfo recipient in recipientInfos) {
						recipient.ResolveCertificate(store, certificateResolver);
					}
				}
			}
	    }

	    public bool Silent
	    {
		    get { return silent; }
		    set { silent = value; }
	    }

	    public bool IsEncrypted {
		    get {
				return isEncrypted;
			}
	    }

	    public SetOfSignerAttributes UnprotectedAttributes
	    {
		    get { return unprotectedAttributes; }
	    }

	    public CertificateCollection Certificates
	    {
		    get { return originatorInfo.Certificates; }
	    }

	    public RevocationListCollection Crls {
		    get { return originatorInfo.Crls; }
	    }

	    public RecipientInfoCollection RecipientInfos
	    {
		    get { return recipientInfos; }
	    }

	    public ContentInfo ContentInfo
	    {
		    // Returns null before any content exists. Otherwise it wraps the current payload bytes
		    // with the content type, so after Decrypt it shows the plaintext. The wrapper is
		    // cached until Encrypt, Decrypt or the setter replaces it.
		    get {
				if (encryptedContentInfo == null) {
					return null;
				}
			    if (decryptedContent == null) {
				    decryptedContent = new ContentInfo(encryptedContentInfo.ContentType.Oid, encryptedContentInfo.EncryptedContent);
			    }
			    return decryptedContent;
		    }
		    // Refused while the message is encrypted. It keeps the current content-encryption
		    // algorithm and rebuilds the encrypted content info around the new plaintext.
		    set
		    {
				if (isEncrypted) {
					throw new System.Security.Cryptography.CryptographicException("Cannot change content of an encrypted message, derypt it first.");
				}
			    decryptedContent = value;
			    Quatezo.Security.Cryptography.Pkcs.PkcsAlgorithmIdentifier algorithmIdentifier = encryptedContentInfo.ContentEncryptionAlgorithm;
			    encryptedContentInfo = new Quatezo.Security.Cryptography.Pkcs.EncryptedContentInfo(decryptedContent, algorithmIdentifier);
		    }
	    }

	    public PkcsAlgorithmIdentifier ContentEncryptionAlgorithm
	    {
		    // Returns a clone, so changes the caller makes do not alter the algorithm used for the
		    // content. The clone is also stored in a field.
		    get {
					if (encryptedContentInfo == null || encryptedContentInfo.ContentEncryptionAlgorithm == null) {
						return null;
					}
					contentEncryptionAlgorithm = encryptedContentInfo.ContentEncryptionAlgorithm.Clone();
					return contentEncryptionAlgorithm;
			}
	    }

	    /// <summary>
	    /// True as soon as any recipient reports a private key. HasGostRecipientKey is consulted
	    /// only after that loop finds none.
	    /// </summary>
	    public bool HasPrivateKey {
		    get {
				foreach (RecipientInfo recipient in recipientInfos) {
					if (recipient.HasPrivateKey) {
						return true;
					}
				}
				return HasGostRecipientKey();
		    }
	    }

	    /// <summary>
	    /// The first recipient, in collection order, whose DecryptContentEncryptionKey returns
	    /// non-null supplies the key. Later calls return the cached array itself without asking the
	    /// recipients again. Null means no recipient could decrypt it.
	    /// </summary>
	    public byte[] GetContentEncryptionKey() {
			if (key != null) {
				return key;
			}
			foreach (RecipientInfo recipient in recipientInfos) {
				byte[] recipientKey = recipient.DecryptContentEncryptionKey(silent);
				if (recipientKey != null) {
					key = recipientKey;
					return (recipientKey);
				}
			}
			return null;
	    }

	    /*!
	    @brief Gibt standard Symmetrische-Algorithmus-Implementierung zurück.
	    */
	    public System.Security.Cryptography.SymmetricAlgorithm CreateSymmetricAlgorithm() {
			// A null return means no key is available, and Decrypt takes that as the signal to try
			// DecryptGost.
			byte[] keyBytes = GetContentEncryptionKey();
			if (keyBytes == null) {
				return null;
			}
			if (encryptedContentInfo == null) {
				throw new System.Security.Cryptography.CryptographicException("No message has been loaded yet.");
			}
		    return encryptedContentInfo.CreateSymmetricAlgorithm(keyBytes);
	    }

	    /// <summary>
	    /// One object identifier routes to EncryptGost. For any other algorithm, recipients holding
	    /// GOST certificates are rejected before the payload is encrypted in place with the content
	    /// key. Recipients without a certificate pass this check.
	    /// </summary>
	    public void Encrypt() {
			if (isEncrypted) {
				throw new CryptographicException("The message is already encrypted.");
			}
			if (encryptedContentInfo.ContentEncryptionAlgorithm.Oid.Value == "1.2.643.2.2.21") {
				EncryptGost();
				return;
			}

			for (int i = 0; i < recipientInfos.Count; i++) {
				RecipientInfo recipient = (RecipientInfo)recipientInfos[i];
				Quatezo.Security.Certificates.CertificateWrapper certificate = recipient.Certificate;
				if (certificate != null && certificate.KeyAlgorithm == Quatezo.Security.Certificates.KeyAlgorithm.Gost) {
					throw new System.Security.Cryptography.CryptographicException("Cannot use the selected content encryption algorithm with GOST certificates.");
				}
			}
			System.Security.Cryptography.SymmetricAlgorithm algorithm = CreateSymmetricAlgorithm();
			if (algorithm == null) {
				throw new CryptographicException("Cannot retrieve the symmetric key.");
			}
			System.Security.Cryptography.ICryptoTransform encryptor = algorithm.CreateEncryptor();
			byte[] data = encryptedContentInfo.EncryptedContent;
			// The whole payload is transformed in one TransformFinalBlock call. The ciphertext
			// replaces the plaintext, and the cached content view is dropped.
			data = encryptor.TransformFinalBlock(data, 0, data.Length);
			encryptedContentInfo.EncryptedContent = data;
			decryptedContent = null;
			isEncrypted = true;
	    }

	    [System.Security.SecuritySafeCritical]
		private void EncryptGost() {
			IntPtr[] certificateHandles = new IntPtr[recipientInfos.Count];
			for (int i = 0; i < recipientInfos.Count; i++) {
				RecipientInfo recipient = (RecipientInfo)recipientInfos[i];
				Quatezo.Security.Certificates.CertificateWrapper certificate = recipient.Certificate;
				if (certificate == null) {
throw new System.Security.Cryptography.CryptographicException("The selected content encryption algorithm requires all recipient certificates to be present.");
				}
				if (certificate.KeyAlgorithm != Quatezo.Security.Certificates.KeyAlgorithm.Gost) {
throw new System.Security.Cryptography.CryptographicException("The selected content encryption algorithm can only be used with GOST certificates.");
				}
				certificateHandles[i] = certificate.Handle;
			}
			byte[] data = encryptedContentInfo.EncryptedContent;
			Crypt32NativeMethods.CRYPT_ENCRYPT_MESSAGE_PARA encryptParams;
			encryptParams = new Crypt32NativeMethods.CRYPT_ENCRYPT_MESSAGE_PARA();
			encryptParams.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Crypt32NativeMethods.CRYPT_ENCRYPT_MESSAGE_PARA));
			encryptParams.dwMsgEncodingType = 65537; // X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
			encryptParams.hCryptProv = GostCryptoProvider.AcquireContext();
			encryptParams.ContentEncryptionAlgorithm.pszObjId = "1.2.643.2.2.21";
			int encryptedLength = 0;
			if (Crypt32NativeMethods.CryptEncryptMessage(ref encryptParams, certificateHandles.Length, certificateHandles, data, data.Length, null, ref encryptedLength) == 0)
			    throw new CryptographicException(String.Format("Unable to encrypt message ({0}).", Marshal.GetLastWin32Error()));
			byte[] encrypted = new byte[encryptedLength];
			if (Crypt32NativeMethods.CryptEncryptMessage(ref encryptParams, certificateHandles.Length, certificateHandles, data, data.Length, encrypted, ref encryptedLength) == 0)
			    throw new CryptographicException(String.Format("Unable to encrypt message ({0}).", Marshal.GetLastWin32Error()));
			if (encryptedLength < encrypted.Length) {
				byte[] trimmed = new byte[encryptedLength];
				Array.Copy(encrypted, trimmed, encryptedLength);
				encrypted = trimmed;
			}
			// The native result is decoded into a temporary message. Each own recipient is matched
			// to a decoded recipient by issuer string and serial number and takes its encrypted
			// key. The encrypted content and algorithm then come from the decoded message. A
			// decoded recipient that is not key transport, or an own recipient with no match,
			// raises an exception.
			EnvelopedData decoded = new EnvelopedData();
			decoded.Decode(encrypted);
			foreach (KeyTransRecipientInfo target in recipientInfos) {
				Boolean found = false;
				foreach (RecipientInfo recipient in decoded.recipientInfos) {
					if (!(recipient is KeyTransRecipientInfo)) {
throw new System.Security.Cryptography.CryptographicException("Encrypted message uses an unsupported format.");
					}
					if (recipient.RecipientIdentifier.Issuer.ToString() == target.Certificate.GetIssuer() &&
							AsnInteger.AreEqual(recipient.RecipientIdentifier.SerialNumber, target.Certificate.GetSerialNumber())) {
						found = true;
						target.SetEncryptedKey(recipient.EncryptedKey);
						break;
					}
				}
				if (!found) {
					throw new System.Security.Cryptography.CryptographicException("Encrypted message uses does not cotnain all recipients.");
				}
			}
			encryptedContentInfo = new EncryptedContentInfo(decoded.ContentInfo, decoded.encryptedContentInfo.ContentEncryptionAlgorithm);
			contentEncryptionAlgorithm = null;
			decryptedContent = null;
			isEncrypted = true;
		}

		/// <summary>
		/// A recipient counts only when it has a private key, a GOST certificate, and a certificate
		/// store with a name and an open handle. DecryptGost uses the same test to choose its
		/// recipient.
		/// </summary>
		private bool HasGostRecipientKey() {
			foreach (RecipientInfo recipient in recipientInfos) {
				if (recipient.HasPrivateKey) {
					Quatezo.Security.Certificates.CertificateWrapper certificate = recipient.Certificate;
					if (certificate != null) {
						Quatezo.Security.Certificates.KeyAlgorithm keyType = certificate.KeyAlgorithm;
						if (KeyAlgorithm.Gost == keyType) {
							CertificateStore store = certificate.Store;
							if (store != null) {
								if (store.Name != null && store.Handle != IntPtr.Zero) {
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

	    [System.Security.SecuritySafeCritical]
		private byte[] DecryptGost() {
			foreach (RecipientInfo recipient in recipientInfos) {
				if (recipient.HasPrivateKey) {
					Quatezo.Security.Certificates.CertificateWrapper certificate = recipient.Certificate;
					if (certificate != null) {
						Quatezo.Security.Certificates.KeyAlgorithm keyType = certificate.KeyAlgorithm;
						if (KeyAlgorithm.Gost == keyType) {
							CertificateStore store = certificate.Store;
							if (store != null) {
								if (store.Name != null && store.Handle != IntPtr.Zero) {
									byte[] encoded = Encode();
									Crypt32NativeMethods.CRYPT_DECRYPT_MESSAGE_PARA decryptParams;
									decryptParams = new Crypt32NativeMethods.CRYPT_DECRYPT_MESSAGE_PARA();
									decryptParams.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Crypt32NativeMethods.CRYPT_DECRYPT_MESSAGE_PARA));
									decryptParams.dwMsgAndCertEncodingType = 65537; // X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
									decryptParams.cCertStore = 1; // one certificate store
									decryptParams.dwFlags = silent ? 64 : 0;
									store = new CertificateStore(store.Name, store.Handle);
									System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(store.Handle, System.Runtime.InteropServices.GCHandleType.Pinned);
									try {
										decryptParams.rghCertStore = handle.AddrOfPinnedObject();
										Int32 decryptedLength = 0;
										if (Crypt32NativeMethods.CryptDecryptMessage(ref decryptParams, encoded, encoded.Length, null, ref decryptedLength, IntPtr.Zero) == 0) {
											throw new System.Security.Cryptography.CryptographicException(String.Format("Unable to decrypt message ({0}).", Marshal.GetLastWin32Error()));
										}
										byte[] decrypted = new byte[decryptedLength];
										if (Crypt32NativeMethods.CryptDecryptMessage(ref decryptParams, encoded, encoded.Length, decrypted, ref decryptedLength, IntPtr.Zero) == 0) {
											throw new System.Security.Cryptography.CryptographicException(String.Format("Unable to decrypt message ({0}).", Marshal.GetLastWin32Error()));
										}
										if (decryptedLength < decrypted.Length) {
											byte[] trimmed = new byte[decryptedLength];
											Array.Copy(decrypted, trimmed, decryptedLength);
											decrypted = trimmed;
										}
										return decrypted;
									} finally {
										handle.Free();
									}
								}
							}
						}
					}
				}
			}
			return null;
	    }

	    /*!
	    @brief Entschlüsselt Nachricht.
	    */
	    public void Decrypt() {
			// The managed path is tried first. A null symmetric algorithm, meaning no key could be
			// obtained, switches to DecryptGost. Either way the plaintext replaces the payload and
			// the message becomes unencrypted, so its content can be changed and encrypted again.
			if (!isEncrypted) {
				throw new CryptographicException("The message is already decrypted.");
			}

			byte[] data;
			System.Security.Cryptography.SymmetricAlgorithm algorithm = CreateSymmetricAlgorithm();
			if (algorithm == null) {
				data = DecryptGost();
				if (data == null) {
					throw new CryptographicException("Cannot retrieve the symmetric key.");
				}
			} else {
			    System.Security.Cryptography.ICryptoTransform decryptor = algorithm.CreateDecryptor();
				data = encryptedContentInfo.EncryptedContent;
				data = decryptor.TransformFinalBlock(data, 0, data.Length);
				decryptor.Dispose();
				algorithm.Clear();
			}
			encryptedContentInfo.EncryptedContent = data;
			decryptedContent = null;
			isEncrypted = false;
	    }

	    /// <summary>
	    /// Checks only that the outer element is a constructed SEQUENCE; the fields are filled
	    /// through GetElementToParse.
	    /// </summary>
	    void /* AsnEncodedData */ IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	    {
			AsnSerializer.CheckTag(AsnTag.Sequence, tag, constructed);
	    }

	    /// <summary>
	    /// Maps each element index to the object that parses it. The existing version, originator
	    /// and recipient objects are reused, which is why decoding starts with Reset. The encrypted
	    /// content info is created anew here, so ProcessElements can tell when it was absent.
	    /// Unknown indices return null.
	    /// </summary>
	    IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
	    {
		    int position = index;
			switch (position) {
		    case 0x0000:
			    return version;
		    case 0x10000:
			    return originatorInfo;
		    case 0x01:
			    return recipientInfos;
		    case 0x02:
			    encryptedContentInfo = new Quatezo.Security.Cryptography.Pkcs.EncryptedContentInfo();
			    return encryptedContentInfo;
		    case 0x10001:
			    return new AsnImplicitTaggedValue(unprotectedAttributes, 1, AsnTag.SetOf);
			default:
				return null;
			}
	    }

		void IAsnSerializable.Decode(Byte[] buffer, Int32 offset, Int32 count) {
		}

		/// <summary>
		/// Runs after the elements are parsed. A negative version marks a stored unencrypted
		/// message and is turned back, so -1 becomes 0 and -4 becomes 3, with isEncrypted set to
		/// false. A non-negative version means ciphertext. Each recipient is then attached to this
		/// message and has its certificate resolved against the originator certificates and the
		/// resolver.
		/// </summary>
		void IAsnSerializable.ProcessElements() {
			if (encryptedContentInfo == null) {
				throw new System.Security.Cryptography.CryptographicException("Enveloped data does not contain an encrypted content info.");
			}
		    int versionNumber = version.ToInt32();
		    if (versionNumber < 0) {
			    versionNumber = -1 - versionNumber;
			    version = new AsnInteger(versionNumber);
			    isEncrypted = false;
		    } else {
			    isEncrypted = true;
		    }
			using (Quatezo.Security.Certificates.CertificateStore store = new Quatezo.Security.Certificates.CertificateStore(originatorInfo.Certificates)) {
				foreach (RecipientInfo recipient in recipientInfos) {
					recipient.SetOwner(this);
					recipient.ResolveCertificate(store, certificateResolver);
				}
			}
	    }

	    /// <summary>
	    /// The version is derived on each encode: 3 when any recipient is not key transport,
	    /// otherwise 0 or 2 depending on originator info, attributes and recipient versions. While
	    /// the message is unencrypted it is written as -1 - version, so 0 becomes -1 and 3 becomes
	    /// -4. Empty originator info and an empty attribute set are left out; present ones get
	    /// implicit tags 0 and 1.
	    /// </summary>
	    void IAsnSerializable.Encode(AsnEncodingContext writer)
	    {
		    int versionNumber;
		    if (recipientInfos.HasNonKeyTransportRecipients) {
			    versionNumber = 3;
		    } else if (originatorInfo.IsEmpty || unprotectedAttributes.Count == 0) {
			    versionNumber = 0;
		    } else {
			    versionNumber = 0;
			    foreach (RecipientInfo recipient in recipientInfos) {
				    if (recipient.Version != 0) {
					    versionNumber = 2;
					    break;
				    }
			    }
		    }
		    if (!isEncrypted) {
			    versionNumber = -1 - versionNumber;
		    }
		    version = new AsnInteger(versionNumber);

			ArrayList elements = new ArrayList();
			elements.Add(version);
			if (!originatorInfo.IsEmpty) {
				elements.Add(new AsnImplicitTaggedValue(originatorInfo, 0, AsnTag.Sequence));
			}
			elements.Add(recipientInfos);
			elements.Add(encryptedContentInfo);
			if (unprotectedAttributes.Count > 0) {
				elements.Add(new AsnImplicitTaggedValue(unprotectedAttributes, 1, AsnTag.SetOf));
			}
			writer.EncodeValues(AsnTag.Sequence, elements);
	    }

		/// <summary>
		/// Resets the message and returns a stream whose written bytes are parsed into
		/// outerContentInfo, which fills this instance. Callers close it after the last write.
		/// </summary>
		private System.IO.Stream CreateDecoderStream()
		{
			Reset();
			return new AsnSerializer(outerContentInfo);
		}

	    // Used for decoding incomming messages
	    public void Decode(byte[] encodedMessage) {
	        if (encodedMessage == null)
	            throw new ArgumentNullException("encodedMessage");

		    System.IO.Stream decoder = CreateDecoderStream();
			decoder.Write(encodedMessage, 0, encodedMessage.Length);
			decoder.Close();
	    }

		/// <summary>
		/// Returns the encoding in a new array and, like Encode(Stream), throws for an unencrypted
		/// message.
		/// </summary>
		public byte[] Encode() {
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
		    Encode(stream);
		    return stream.ToArray();
		}

		/// <summary>
		/// Parses the outer wrapper of the given byte range and compares its content type with the
		/// one Reset assigns.
		/// </summary>
		public static bool IsEnvelopedData(byte[] data, int offset, int count)
		{
		    OuterContentInfo info = new OuterContentInfo();
		    AsnSerializer.Deserialize(info, data, offset, count);
		    return info.ContentType.Value == "1.2.840.113549.1.7.3";
		}

	    /// <summary>
	    /// Copies the input in 1024-byte chunks until Read returns 0, then closes both the decoder
	    /// and the caller's input stream.
	    /// </summary>
	    public void Decode(System.IO.Stream input) 
	    {
		    if (input == null)
			    throw new ArgumentNullException("input");

			Reset();
		    byte[] buffer = new byte[1024];
		    System.IO.Stream decoder = CreateDecoderStream();
		    while (true) {
			    int read = input.Read(buffer, 0, buffer.Length);
			    if (read == 0)
				    break;
			    decoder.Write(buffer, 0, read);
		    }
		    decoder.Close();
		    input.Close();
	    }

	    public void Encode(System.IO.Stream output) {
	        if (output == null) {
	            throw new ArgumentNullException("output");
	        }

			// Only encrypted messages can be written through this method.
			if (!isEncrypted) {
				throw new CryptographicException("The message is not encrypted. Call the Encrypt method first.");
			}

			AsnEncodingContext writer = new AsnEncodingContext(output);
			writer.Encode(outerContentInfo);
			writer.Flush();
	    }
    }
}
