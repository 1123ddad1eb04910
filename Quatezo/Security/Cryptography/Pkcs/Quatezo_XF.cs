namespace Quatezo.Security.Cryptography.Pkcs {
	using Quatezo.Security.Certificates;
	using Quatezo.Security.Cryptography.X509Certificates;

	/// <summary>
	/// Factory for certificate resolvers. Quatezo_K7D searches the extra store and then the system
	/// locations; Quatezo_M8D searches only the extra store.
	/// </summary>
	internal abstract class Quatezo_XF {
		public static readonly Quatezo_AG Quatezo_K7D = new StoreResolver(false);
		internal static readonly Quatezo_AG Quatezo_M8D = new StoreResolver(true);

		private Quatezo_XF() {
		}

		public static Quatezo_AG Quatezo_L8D(params Quatezo_CC[] certificates) {
			return new CertificateListResolver(certificates);
		}

		private class CertificateListResolver : Quatezo_AG {
			readonly Quatezo_CC[] certificates;
			public CertificateListResolver(Quatezo_CC[] certificateList) {
				certificates = certificateList;
			}

			/// <summary>
			/// Checks the given certificates first, then falls back to the default store resolver.
			/// </summary>
			public Quatezo_CC /* X509Certificate2 */ Quatezo_Z2B(SubjectIdentifier recipientId, Quatezo_OC /* StoreFacade */ extraStore) {
					if (certificates != null) {
						for (int i = 0; i < certificates.Length; i++) {
							for (int j = 0; j < certificates[i].Quatezo_Z9C; j++) {
								switch (recipientId.Type) {
									case SubjectIdentifierType.B:
										if (recipientId.Issuer.ToString() == certificates[i][j].Quatezo_R5C().ToString() &&
											AsnInteger.AreEqual(recipientId.SerialNumber, certificates[i][j].Quatezo_L6C())) {
											return certificates[i];
										}
										break;
									case SubjectIdentifierType.C: {
										byte[] keyId = certificates[i][j].Quatezo_X5C();
										byte[] wantedKeyId = recipientId.SubjectKeyIdentifier;
										if (AsnInteger.AreEqual(wantedKeyId, keyId)) {
											return certificates[i];
										}
										// With no stored key identifier, two SHA-1 candidates are
										// tried: one over the value from Quatezo_V5C, and one over
										// the encoding of the public key built from the RSA
										// parameters.
										if (keyId == null) {
											System.Security.Cryptography.SHA1 sha1;
											sha1 = System.Security.Cryptography.SHA1.Create();
											keyId = sha1.ComputeHash(certificates[i][j].Quatezo_V5C());
											if (AsnInteger.AreEqual(wantedKeyId, keyId)) {
												return certificates[i];
											}
											System.Security.Cryptography.RSAParameters rsaParameters = certificates[i][j].Quatezo_P4C(false, true);
											Quatezo_JG publicKey = new Quatezo_JG(rsaParameters);

											keyId = sha1.ComputeHash(publicKey.Quatezo_U2C());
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
					return Quatezo_K7D.Quatezo_Z2B(recipientId, extraStore);
			}
		}

		private class StoreResolver : Quatezo_AG {
			readonly bool searchGivenStoreOnly;
			public StoreResolver(bool givenStoreOnly) {
				searchGivenStoreOnly = givenStoreOnly;
			}
			public Quatezo_CC /* X509Certificate2 */ Quatezo_Z2B(SubjectIdentifier recipientId, Quatezo_OC /* StoreFacade */ extraStore) {
				Quatezo_CC result;
				// The extra store is searched first, so embedded originator certificates take
				// priority over the system stores.
				if (extraStore != null) {
					result = FindInStore(extraStore, 0, recipientId, extraStore);
					if (result != null) {
						return result;
					}
				}
				if (searchGivenStoreOnly) {
					return null;
				}
				Quatezo_SC[] locations = {
			 	    Quatezo_SC.F,
					Quatezo_SC.H,
					Quatezo_SC.B
				};
				for (int i = 0; i < locations.Length; ++i) {
					// Locations that do not exist are skipped, and each opened store is disposed
					// before the next one is tried.
					if (Quatezo_OC.Quatezo_DDD(locations[i])) {
						Quatezo_OC store = new Quatezo_OC(locations[i]);
						result = FindInStore(store, 0, recipientId, extraStore);
						store.Dispose();
						if (result != null) {
							return result;
						}
					}
				}
				return null;
			}

			private static Quatezo_CC FindInStore(Quatezo_OC /* StoreFacade */ store, Quatezo_PC flags, SubjectIdentifier recipientId, Quatezo_OC /* StoreFacade */ extraStore) {
				DistinguishedName issuer = recipientId.Issuer;
				byte[] serialNumber = recipientId.SerialNumber;
				byte[] subjectKeyId = recipientId.SubjectKeyIdentifier;
				Quatezo_XB[] matches;
				if (recipientId.Type == SubjectIdentifierType.B) {
					matches = store.Quatezo_C5C(issuer, serialNumber, flags);
				} else {
					matches = store.Quatezo_C5C(Quatezo_QC.A, subjectKeyId, flags);
				}
				// When there are several matches, the first one wins.
				if (matches.Length == 0) {
					return null;
				}
				Quatezo_CC certificate = Quatezo_CC.Quatezo_DAD(matches[0], extraStore);
				return certificate;
			}
		}
	}
}
