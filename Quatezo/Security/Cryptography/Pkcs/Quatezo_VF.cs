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

    /// <summary>
    /// Envelope for enveloped messages: holds the content in plain or encrypted form, tracked by
    /// isEncrypted, and writes or reads the whole message through outerContentInfo.
    /// </summary>
    [Serializable]
    internal class /* EnvelopedCms */ Quatezo_VF : /* AsnEncodedData */ IAsnSerializable, ISerializable
    {
	    private AsnInteger /* int */ version;
	    private Quatezo_WF /* OriginatorInfo */ originatorInfo;
	    private Quatezo_WG /* RecipientInfoCollection */ recipientInfos;
	    private Quatezo_PF /* EncryptedContentInfo */ encryptedContentInfo;
	    private Quatezo_SE contentEncryptionAlgorithm;
		private SetOfSignerAttributes /* AttributeCollection */ unprotectedAttributes;

	    private byte[] key;
	    private bool isEncrypted;
		private ContentInfo decryptedContent;
		private OuterContentInfo outerContentInfo;
		private ICertificateResolver certificateResolver;
		private bool silent;

	    public Quatezo_VF()
	        : this((ContentInfo)null, (PkcsObjectIdentifier)null) {
	    }

	    public Quatezo_VF(ContentInfo content)
	        : this(content, new PkcsObjectIdentifier("1.2.840.113549.3.7"))
	    {
	    }

	    public Quatezo_VF(ContentInfo content, PkcsObjectIdentifier encryptionAlgorithm)
	        : this(content, encryptionAlgorithm, 0)
	    {
	    }

	    /// <summary>
	    /// The content key is taken from a freshly generated algorithm, then the algorithm is
	    /// cleared, so only the raw key bytes stay on this instance.
	    /// </summary>
	    public Quatezo_VF(ContentInfo content, PkcsObjectIdentifier encryptionAlgorithm, int keyLength) {
	        silent = true;
	        certificateResolver = Quatezo_XF.Quatezo_K7D;
		    
	        // Reset must run before the fields below are set, because it nulls the key, the
	        // content and encryptedContentInfo.
	        Reset();

	        // Null content becomes an empty payload, so encryptedContentInfo is never built around
	        // a null.
	        if (content == null)
	            content = new ContentInfo(new byte[0]);

	        if (encryptionAlgorithm == null)
	            encryptionAlgorithm = new PkcsObjectIdentifier("1.2.840.113549.3.7");

		    SymmetricAlgorithm algorithm;
		    Quatezo.Security.Cryptography.Pkcs.Quatezo_SE algorithmIdentifier;
		    Quatezo.Security.Cryptography.Pkcs.Quatezo_SE.Quatezo_TSC(encryptionAlgorithm, keyLength, out algorithm, out algorithmIdentifier);

	        if (algorithm != null) {
	            key = algorithm.Key;
	            algorithm.Clear();
	        }

	        decryptedContent = content;
	        encryptedContentInfo = new Quatezo.Security.Cryptography.Pkcs.Quatezo_PF(decryptedContent, algorithmIdentifier);
	    }

	    /// <summary>
	    /// Chains to the default constructor so every field exists before the serialized bytes are
	    /// decoded into this instance.
	    /// </summary>
	    private Quatezo_VF(SerializationInfo info, StreamingContext context) : this() {
		    silent = info.GetBoolean("silent");

		    Byte[] data = (Byte[])info.GetValue("data", typeof(Byte[]));
		    new System.IO.MemoryStream(data, false);
		    Quatezo_A2C(data);
	    }

        /// <summary>
        /// Stores the full encoded outer message, so it only succeeds once the message can be
        /// written, which the encoder ties to the encrypted state.
        /// </summary>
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
        /// Detaches the old recipients from this envelope before replacing them, so stale recipient
        /// objects no longer point back here.
        /// </summary>
        private void Reset()
		{
			if (recipientInfos != null) {
				for (int i = 0; i < recipientInfos.Count; i++) {
					((Quatezo_TG)recipientInfos[i]).Quatezo_D8D(null);
				}
			}
			
			version = new AsnInteger(0);
			originatorInfo = new Quatezo_WF();
			recipientInfos = new Quatezo_WG(this);
			encryptedContentInfo = null;
			contentEncryptionAlgorithm = null;
			unprotectedAttributes = new SetOfSignerAttributes();
			key = null;
			isEncrypted = false;
			decryptedContent = null;
			
			// The outer wrapper is bound to this instance, so encoding or decoding it writes to
			// and reads from these same fields.
			outerContentInfo = new OuterContentInfo(this, new PkcsObjectIdentifier("1.2.840.113549.1.7.3"));
		}
		
		public Quatezo_VF Quatezo_K1C() /* Clone */
		{
			return new Quatezo_VF(this);
		}

		/// <summary>
		/// Deep copy: the recipients, the content info and the attributes are cloned and the key
		/// array is copied, so changes to the clone leave the source alone. Certificates and CRLs
		/// are added by reference.
		/// </summary>
		private Quatezo_VF(Quatezo_VF source)
		{
			version = new AsnInteger(0);
			outerContentInfo = new OuterContentInfo(this, new PkcsObjectIdentifier("1.2.840.113549.1.7.3"));
			originatorInfo = new Quatezo_WF();
			foreach (Quatezo.Security.Certificates.CertificateWrapper certificate in source.originatorInfo.Quatezo_HAD) {
				originatorInfo.Quatezo_HAD.Add(certificate);
			}
			foreach (RevocationList crl in source.originatorInfo.Quatezo_I7D) {
				originatorInfo.Quatezo_I7D.Add(crl);
			}
			recipientInfos = new Quatezo_WG(this);
			foreach (Quatezo_TG recipient in source.recipientInfos) {
				recipientInfos.Quatezo_L5C(recipient.Quatezo_K1C());
			}
	        if (source.encryptedContentInfo != null)
	            encryptedContentInfo = source.encryptedContentInfo.Quatezo_K1C();
			unprotectedAttributes = new SetOfSignerAttributes();
			foreach (SignerAttribute attribute in source.unprotectedAttributes) {
                unprotectedAttributes.Add((IAsnSerializable)attribute.Quatezo_K1C());
			}
			if (source.key != null)
				key = (byte[])source.key.Clone();
			isEncrypted = source.isEncrypted;
			certificateResolver = source.certificateResolver;
			silent = source.silent;
		}

	    public ICertificateResolver Quatezo_M7D
	    {
	        get { return certificateResolver; }
	        // Setting the same resolver again is a no-op. Otherwise every recipient searches
	        // again, with the originator certificates as an extra store.
	        set
	        {
				if (certificateResolver == value) {
					return;
				}
	            certificateResolver = value;

				using (Quatezo.Security.Certificates.CertificateStore store = new CertificateStore(originatorInfo.Quatezo_HAD)) {
					foreach (Quatezo_TG recipient in recipientInfos) {
						recipient.Quatezo_N7D(store, certificateResolver);
					}
				}
			}
	    }

	    public bool Quatezo_O7D
	    {
		    get { return silent; }
		    set { silent = value; }
	    }

	    public bool Quatezo_P7D {
		    get {
				return isEncrypted;
			}
	    }

	    public SetOfSignerAttributes Quatezo_Q7D
	    {
		    get { return unprotectedAttributes; }
	    }

	    public CertificateCollection Quatezo_HAD
	    {
		    get { return originatorInfo.Quatezo_HAD; }
	    }

	    public RevocationListCollection Quatezo_I7D {
		    get { return originatorInfo.Quatezo_I7D; }
	    }

	    public Quatezo_WG Quatezo_R7D
	    {
		    get { return recipientInfos; }
	    }

	    /// <summary>
	    /// Built lazily from the content info and cached until an encrypt or decrypt clears the
	    /// cache. While encrypted, it wraps the ciphertext bytes.
	    /// </summary>
	    public ContentInfo Quatezo_LF
	    {
		    get {
				if (encryptedContentInfo == null) {
					return null;
				}
			    if (decryptedContent == null) {
				    decryptedContent = new ContentInfo(encryptedContentInfo.Quatezo_M6D.Oid, encryptedContentInfo.Quatezo_L6D);
			    }
			    return decryptedContent;
		    }
		    set
		    {
				// Content can only be replaced while plaintext, and the current encryption
				// algorithm is kept for the new content.
				if (isEncrypted) {
					throw new System.Security.Cryptography.CryptographicException("Cannot change content of an encrypted message, derypt it first.");
				}
			    decryptedContent = value;
			    Quatezo.Security.Cryptography.Pkcs.Quatezo_SE algorithmIdentifier = encryptedContentInfo.Quatezo_ZOD;
			    encryptedContentInfo = new Quatezo.Security.Cryptography.Pkcs.Quatezo_PF(decryptedContent, algorithmIdentifier);
		    }
	    }

	    /// <summary>
	    /// Returns a fresh clone on each read, so callers cannot change the algorithm stored in the
	    /// content info.
	    /// </summary>
	    public Quatezo_SE Quatezo_ZOD
	    {
		    get {
					if (encryptedContentInfo == null || encryptedContentInfo.Quatezo_ZOD == null) {
						return null;
					}
					contentEncryptionAlgorithm = encryptedContentInfo.Quatezo_ZOD.Quatezo_K1C();
					return contentEncryptionAlgorithm;
			}
	    }

	    /// <summary>
	    /// True if any recipient reports it, or if a GOST recipient has a usable store handle for
	    /// the native decrypt path.
	    /// </summary>
	    public bool Quatezo_R6C {
		    get {
				foreach (Quatezo_TG recipient in recipientInfos) {
					if (recipient.Quatezo_R6C) {
						return true;
					}
				}
				return HasGostRecipientKey();
		    }
	    }

	    /// <summary>
	    /// The key is cached after the first recipient that can unwrap it. Returns null when none
	    /// can, which callers treat as the GOST case or as failure.
	    /// </summary>
	    public byte[] Quatezo_T7D() {
			if (key != null) {
				return key;
			}
			foreach (Quatezo_TG recipient in recipientInfos) {
				byte[] recipientKey = recipient.Quatezo_K7C(silent);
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
	    public System.Security.Cryptography.SymmetricAlgorithm Quatezo_S2D() {
			byte[] keyBytes = Quatezo_T7D();
			if (keyBytes == null) {
				return null;
			}
			if (encryptedContentInfo == null) {
				throw new System.Security.Cryptography.CryptographicException("No message has been loaded yet.");
			}
		    return encryptedContentInfo.Quatezo_S2D(keyBytes);
	    }

	    /// <summary>
	    /// The GOST algorithm is sent to the native API. Any other algorithm is encrypted here with
	    /// the content key, and GOST recipient certificates are refused because they cannot take a
	    /// key wrapped here.
	    /// </summary>
	    public void Quatezo_F9C() {
			if (isEncrypted) {
				throw new CryptographicException("The message is already encrypted.");
			}
			if (encryptedContentInfo.Quatezo_ZOD.Quatezo_U4C.Value == "1.2.643.2.2.21") {
				EncryptGost();
				return;
			}

			for (int i = 0; i < recipientInfos.Count; i++) {
				Quatezo_TG recipient = (Quatezo_TG)recipientInfos[i];
				Quatezo.Security.Certificates.CertificateWrapper certificate = recipient.Quatezo_XB;
				if (certificate != null && certificate.KeyAlgorithm == Quatezo.Security.Certificates.KeyAlgorithm.D) {
					throw new System.Security.Cryptography.CryptographicException("Cannot use the selected content encryption algorithm with GOST certificates.");
				}
			}
			System.Security.Cryptography.SymmetricAlgorithm algorithm = Quatezo_S2D();
			if (algorithm == null) {
				throw new CryptographicException("Cannot retrieve the symmetric key.");
			}
			System.Security.Cryptography.ICryptoTransform encryptor = algorithm.CreateEncryptor();
			byte[] data = encryptedContentInfo.Quatezo_L6D;
			// TransformFinalBlock handles the whole payload at once, so the message is fully
			// encrypted in memory.
			data = encryptor.TransformFinalBlock(data, 0, data.Length);
			encryptedContentInfo.Quatezo_L6D = data;
			decryptedContent = null;
			isEncrypted = true;
	    }

	    [System.Security.SecuritySafeCritical]
		private void EncryptGost() {
			IntPtr[] certificateHandles = new IntPtr[recipientInfos.Count];
			for (int i = 0; i < recipientInfos.Count; i++) {
				Quatezo_TG recipient = (Quatezo_TG)recipientInfos[i];
				Quatezo.Security.Certificates.CertificateWrapper certificate = recipient.Quatezo_XB;
				if (certificate == null) {
throw new System.Security.Cryptography.CryptographicException("The selected content encryption algorithm requires all recipient certificates to be present.");
				}
				if (certificate.KeyAlgorithm != Quatezo.Security.Certificates.KeyAlgorithm.D) {
throw new System.Security.Cryptography.CryptographicException("The selected content encryption algorithm can only be used with GOST certificates.");
				}
				certificateHandles[i] = certificate.Handle;
			}
			byte[] data = encryptedContentInfo.Quatezo_L6D;
			Crypt32NativeMethods.CRYPT_ENCRYPT_MESSAGE_PARA encryptParams;
			encryptParams = new Crypt32NativeMethods.CRYPT_ENCRYPT_MESSAGE_PARA();
			// The native struct must carry its own marshalled size in the first field.
			encryptParams.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Crypt32NativeMethods.CRYPT_ENCRYPT_MESSAGE_PARA));
			encryptParams.dwMsgEncodingType = 65537; // X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
			encryptParams.hCryptProv = GostCryptoProvider.AcquireContext();
			encryptParams.ContentEncryptionAlgorithm.pszObjId = "1.2.643.2.2.21";
			int encryptedLength = 0;
			// The first call, with a null buffer, only asks for the size. The second call fills
			// the buffer and may report a smaller length, which is trimmed below.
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
			Quatezo_VF decoded = new Quatezo_VF();
			decoded.Quatezo_A2C(encrypted);
			// Every local recipient must be matched by issuer and serial number in the native
			// output. A missing one aborts before any state changes, so the message stays
			// plaintext.
			foreach (Quatezo_UG target in recipientInfos) {
				Boolean found = false;
				foreach (Quatezo_TG recipient in decoded.recipientInfos) {
					if (!(recipient is Quatezo_UG)) {
throw new System.Security.Cryptography.CryptographicException("Encrypted message uses an unsupported format.");
					}
					if (recipient.Quatezo_Y7D.Issuer.ToString() == target.Quatezo_XB.GetIssuer() &&
							AsnInteger.AreEqual(recipient.Quatezo_Y7D.SerialNumber, target.Quatezo_XB.GetSerialNumber())) {
						found = true;
						target.Quatezo_Z7D(recipient.Quatezo_A8D);
						break;
					}
				}
				if (!found) {
					throw new System.Security.Cryptography.CryptographicException("Encrypted message uses does not cotnain all recipients.");
				}
			}
			encryptedContentInfo = new Quatezo_PF(decoded.Quatezo_LF, decoded.encryptedContentInfo.Quatezo_ZOD);
			contentEncryptionAlgorithm = null;
			decryptedContent = null;
			isEncrypted = true;
		}

		private bool HasGostRecipientKey() {
			foreach (Quatezo_TG recipient in recipientInfos) {
				if (recipient.Quatezo_R6C) {
					Quatezo.Security.Certificates.CertificateWrapper certificate = recipient.Quatezo_XB;
					if (certificate != null) {
						Quatezo.Security.Certificates.KeyAlgorithm keyType = certificate.KeyAlgorithm;
						if (KeyAlgorithm.D == keyType) {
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

	    /// <summary>
	    /// Used when no managed key could be recovered. It decrypts the whole encoded message
	    /// through the first GOST recipient whose certificate store has a native handle.
	    /// </summary>
	    [System.Security.SecuritySafeCritical]
		private byte[] DecryptGost() {
			foreach (Quatezo_TG recipient in recipientInfos) {
				if (recipient.Quatezo_R6C) {
					Quatezo.Security.Certificates.CertificateWrapper certificate = recipient.Quatezo_XB;
					if (certificate != null) {
						Quatezo.Security.Certificates.KeyAlgorithm keyType = certificate.KeyAlgorithm;
						if (KeyAlgorithm.D == keyType) {
							CertificateStore store = certificate.Store;
							if (store != null) {
								if (store.Name != null && store.Handle != IntPtr.Zero) {
									byte[] encoded = Quatezo_U2C();
									Crypt32NativeMethods.CRYPT_DECRYPT_MESSAGE_PARA decryptParams;
									decryptParams = new Crypt32NativeMethods.CRYPT_DECRYPT_MESSAGE_PARA();
									decryptParams.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Crypt32NativeMethods.CRYPT_DECRYPT_MESSAGE_PARA));
									decryptParams.dwMsgAndCertEncodingType = 65537; // X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
									decryptParams.cCertStore = 1; // one certificate store
									// With silent set, the flag is passed through so the provider
									// is asked not to show a UI during private key access.
									decryptParams.dwFlags = silent ? 64 : 0;
									store = new CertificateStore(store.Name, store.Handle);
									// The store handle is pinned because the native params hold
									// its address during both calls. It is released in the finally
									// block.
									System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(store.Handle, System.Runtime.InteropServices.GCHandleType.Pinned);
									try {
										decryptParams.rghCertStore = handle.AddrOfPinnedObject();
										Int32 decryptedLength = 0;
										// Two calls as with encryption: the first gets the size,
										// the second gets the plaintext.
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
	    public void Quatezo_I9C() {
			// Decryption requires the encrypted state. The managed key is tried first and the
			// native GOST path is used only when no key is found.
			if (!isEncrypted) {
				throw new CryptographicException("The message is already decrypted.");
			}

			byte[] data;
			System.Security.Cryptography.SymmetricAlgorithm algorithm = Quatezo_S2D();
			if (algorithm == null) {
				data = DecryptGost();
				if (data == null) {
					throw new CryptographicException("Cannot retrieve the symmetric key.");
				}
			} else {
			    System.Security.Cryptography.ICryptoTransform decryptor = algorithm.CreateDecryptor();
				data = encryptedContentInfo.Quatezo_L6D;
				data = decryptor.TransformFinalBlock(data, 0, data.Length);
				decryptor.Dispose();
				algorithm.Clear();
			}
			encryptedContentInfo.Quatezo_L6D = data;
			decryptedContent = null;
			isEncrypted = false;
	    }

	    void /* AsnEncodedData */ IAsnSerializable.Parse(AsnTag tag, bool constructed, int index)
	    {
			AsnSerializer.CheckTag(AsnTag.M, tag, constructed);
	    }

	    /// <summary>
	    /// Field order follows the sequence: 0x10000 and 0x10001 look like context tags [0] and
	    /// [1], and the other indexes are positions. A new content info is made on each decode.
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
			    encryptedContentInfo = new Quatezo.Security.Cryptography.Pkcs.Quatezo_PF();
			    return encryptedContentInfo;
		    case 0x10001:
			    return new AsnImplicitTaggedValue(unprotectedAttributes, 1, AsnTag.L);
			default:
				return null;
			}
	    }

		void IAsnSerializable.Decode(Byte[] buffer, Int32 offset, Int32 count) {
		}

		/// <summary>
		/// Plaintext messages are written with a negative version, -1 - v, so decoding restores the
		/// flag. For example, v=2 is stored as -3, and -3 decodes back to 2 with isEncrypted false.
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
			// After decoding, recipients are linked to this envelope and look up their
			// certificates, with the embedded originator certificates also searched.
			using (Quatezo.Security.Certificates.CertificateStore store = new Quatezo.Security.Certificates.CertificateStore(originatorInfo.Quatezo_HAD)) {
				foreach (Quatezo_TG recipient in recipientInfos) {
					recipient.Quatezo_D8D(this);
					recipient.Quatezo_N7D(store, certificateResolver);
				}
			}
	    }

	    void IAsnSerializable.Encode(AsnEncodingContext writer)
	    {
		    int versionNumber;
		    // The version is derived from the recipients, the originator info and the attributes,
		    // then negated with -1 - v when the content is not encrypted.
		    if (recipientInfos.Quatezo_E8D) {
			    versionNumber = 3;
		    } else if (originatorInfo.Quatezo_F8D || unprotectedAttributes.Count == 0) {
			    versionNumber = 0;
		    } else {
			    versionNumber = 0;
			    foreach (Quatezo_TG recipient in recipientInfos) {
				    if (recipient.Quatezo_G8D != 0) {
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
			if (!originatorInfo.Quatezo_F8D) {
				elements.Add(new AsnImplicitTaggedValue(originatorInfo, 0, AsnTag.M));
			}
			elements.Add(recipientInfos);
			elements.Add(encryptedContentInfo);
			if (unprotectedAttributes.Count > 0) {
				elements.Add(new AsnImplicitTaggedValue(unprotectedAttributes, 1, AsnTag.L));
			}
			writer.EncodeValues(AsnTag.M, elements);
	    }

		/// <summary>
		/// Decoding always starts from a cleared envelope, so leftover recipients or keys from
		/// before cannot mix in.
		/// </summary>
		private System.IO.Stream CreateDecoderStream()
		{
			Reset();
			return new AsnSerializer(outerContentInfo);
		}

	    // Used for decoding incomming messages
	    public void Quatezo_A2C(byte[] encodedMessage) {
	        if (encodedMessage == null)
	            throw new ArgumentNullException("encodedMessage");

		    System.IO.Stream decoder = CreateDecoderStream();
			decoder.Write(encodedMessage, 0, encodedMessage.Length);
			decoder.Close();
	    }

		public byte[] Quatezo_U2C() {
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
		    Quatezo_E1C(stream);
		    return stream.ToArray();
		}

		/// <summary>
		/// Only checks whether the outer content type is enveloped data. The bytes are still fully
		/// decoded to do so.
		/// </summary>
		public static bool Quatezo_J8D(byte[] data, int offset, int count)
		{
		    OuterContentInfo info = new OuterContentInfo();
		    AsnSerializer.Deserialize(info, data, offset, count);
		    return info.ContentType.Value == "1.2.840.113549.1.7.3";
		}

	    /// <summary>
	    /// Streams the input in 1024-byte chunks into the decoder. The input stream is closed here,
	    /// and the caller loses it.
	    /// </summary>
	    public void Quatezo_K4C(System.IO.Stream input) 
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

	    public void Quatezo_E1C(System.IO.Stream output) {
	        if (output == null) {
	            throw new ArgumentNullException("output");
	        }

			// Only encrypted messages can be written out. Plaintext state cannot be exported by
			// this method.
			if (!isEncrypted) {
				throw new CryptographicException("The message is not encrypted. Call the Encrypt method first.");
			}

			AsnEncodingContext writer = new AsnEncodingContext(output);
			writer.Encode(outerContentInfo);
			writer.Flush();
	    }
    }
}
