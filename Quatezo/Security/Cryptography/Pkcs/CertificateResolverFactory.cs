/*
 * Maps a recipient's SubjectIdentifier to a CertificateChain. FromCertificates builds a resolver
 * that checks caller-supplied chains first and then falls back to Default. The two StoreResolver
 * instances search the given extra store and, unless limited to it, three system store locations
 * in a fixed order. A match by issuer and serial number uses the issuer name and serial number. A
 * match by key identifier uses the subject key identifier, plus SHA-1 fallbacks for certificates
 * that carry none.
 */
namespace Quatezo.Security.Cryptography.Pkcs {
	using Quatezo.Security.Certificates;
	using Quatezo.Security.Cryptography.X509Certificates;

	/// <summary>
	/// Factory for certificate resolvers. Default searches the extra store and then the system
	/// locations; ExtraStoreOnly searches only the extra store.
	/// </summary>
	internal abstract class CertificateResolverFactory {
		public static readonly ICertificateResolver Default = new StoreResolver(false);
		internal static readonly ICertificateResolver ExtraStoreOnly = new StoreResolver(true);

		/// <summary>
		/// The constructor is private on an abstract class, so no instance can be created and
		/// callers reach only the static members.
		/// </summary>
		private CertificateResolverFactory() {
		}

		/// <summary>
		/// The params array is kept by reference. A null array makes every lookup go straight to
		/// Default.
		/// </summary>
		public static ICertificateResolver FromCertificates(params CertificateChain[] certificates) {
			return new CertificateListResolver(certificates);
		}

		private class CertificateListResolver : ICertificateResolver {
			readonly CertificateChain[] certificates;
			public CertificateListResolver(CertificateChain[] certificateList) {
				certificates = certificateList;
			}

			/// <summary>
			/// Scans every certificate of every chain in order and returns the whole chain that
			/// holds the first match, not just the matching certificate. With no match, or for an
			/// identifier type that neither case handles, it defers to Default with the same extra
			/// store, so the extra store and system locations are still searched.
			/// </summary>
			public CertificateChain /* X509Certificate2 */ Resolve(SubjectIdentifier recipientId, CertificateStore /* StoreFacade */ extraStore) {
					if (certificates != null) {
						for (int i = 0; i < certificates.Length; i++) {
							for (int j = 0; j < certificates[i].Count; j++) {
								switch (recipientId.Type) {
									case SubjectIdentifierType.IssuerAndSerialNumber:
										// Issuer names are compared through their string forms,
										// and serial numbers are compared byte-wise through
										// AsnInteger.AreEqual.
										if (recipientId.Issuer.ToString() == certificates[i][j].GetIssuerName().ToString() &&
											AsnInteger.AreEqual(recipientId.SerialNumber, certificates[i][j].GetSerialNumber())) {
											return certificates[i];
										}
										break;
									case SubjectIdentifierType.SubjectKeyIdentifier: {
										// The certificate's own stored identifier is tried first.
										byte[] keyId = certificates[i][j].GetSubjectKeyIdentifier();
										byte[] wantedKeyId = recipientId.SubjectKeyIdentifier;
										if (AsnInteger.AreEqual(wantedKeyId, keyId)) {
											return certificates[i];
										}
										// With no stored key identifier, two SHA-1 candidates are
										// tried: one over the value from GetPublicKey, and one over
										// the encoding of the public key built from the RSA
										// parameters.
										if (keyId == null) {
											System.Security.Cryptography.SHA1 sha1;
											sha1 = System.Security.Cryptography.SHA1.Create();
											keyId = sha1.ComputeHash(certificates[i][j].GetPublicKey());
											if (AsnInteger.AreEqual(wantedKeyId, keyId)) {
												return certificates[i];
											}
											System.Security.Cryptography.RSAParameters rsaParameters = certificates[i][j].GetRsaParameters(false, true);
											SubjectPublicKeyInfo publicKey = new SubjectPublicKeyInfo(rsaParameters);

											keyId = sha1.ComputeHash(publicKey.GetEncoded());
											if (AsnInteger.AreEqual(wantedKeyId, keyId)) {
												return certificates[i];
											}
										}
										break;
									}
								}
							}
						}
					} 
					return Default.Resolve(recipientId, extraStore);
			}
		}

		private class StoreResolver : ICertificateResolver {
			readonly bool searchGivenStoreOnly;
			public StoreResolver(bool givenStoreOnly) {
				searchGivenStoreOnly = givenStoreOnly;
			}
			/// <summary>
			/// Searches the extra store first, when one is given. Unless this is the ExtraStoreOnly
			/// instance, it then searches current-user personal, local-machine personal and
			/// current-user address book. The first store with a match wins, and later stores are
			/// not opened.
			/// </summary>
			public CertificateChain /* X509Certificate2 */ Resolve(SubjectIdentifier recipientId, CertificateStore /* StoreFacade */ extraStore) {
				CertificateChain result;
				if (extraStore != null) {
					result = FindInStore(extraStore, 0, recipientId, extraStore);
					if (result != null) {
						return result;
					}
				}
				if (searchGivenStoreOnly) {
					return null;
				}
				CertificateStoreLocation[] locations = {
			 	    CertificateStoreLocation.CurrentUserPersonal,
					CertificateStoreLocation.LocalMachinePersonal,
					CertificateStoreLocation.CurrentUserAddressBook
				};
				for (int i = 0; i < locations.Length; ++i) {
					// Locations that do not exist are skipped. Each opened store is disposed right
					// after its search, before the result is checked.
					if (CertificateStore.Exists(locations[i])) {
						CertificateStore store = new CertificateStore(locations[i]);
						result = FindInStore(store, 0, recipientId, extraStore);
						store.Dispose();
						if (result != null) {
							return result;
						}
					}
				}
				return null;
			}

			/// <summary>
			/// Any identifier type other than IssuerAndSerialNumber is searched as a subject key
			/// identifier. Only the first match the store returns is used. Its chain is built with
			/// the extra store passed in, so chain members can come from it even when the match
			/// came from a system store.
			/// </summary>
			private static CertificateChain FindInStore(CertificateStore /* StoreFacade */ store, CertificateFindOptions flags, SubjectIdentifier recipientId, CertificateStore /* StoreFacade */ extraStore) {
				DistinguishedName issuer = recipientId.Issuer;
				byte[] serialNumber = recipientId.SerialNumber;
				byte[] subjectKeyId = recipientId.SubjectKeyIdentifier;
				CertificateWrapper[] matches;
				if (recipientId.Type == SubjectIdentifierType.IssuerAndSerialNumber) {
					matches = store.FindCertificates(issuer, serialNumber, flags);
				} else {
					matches = store.FindCertificates(CertificateFindType.SubjectKeyIdentifier, subjectKeyId, flags);
				}
				if (matches.Length == 0) {
					return null;
				}
				return CertificateChain.BuildFrom(matches[0], extraStore);
			}
		}
	}
}
