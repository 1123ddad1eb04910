/*
 * Pins down the ASN.1 encoding rules the CMS classes rely on. Each test compares exact hex against
 * what the encoder writes, then feeds the same bytes back through the decoder. The two Hex helpers
 * turn the expected strings into byte arrays and back into dashless uppercase hex, so the
 * assertions compare strings. Later tests go up a level: content-encryption and hash identifiers
 * built from object identifiers, and how CertificateStore picks a certificate by issuer and serial
 * or by key identifier. The last test checks an openssl envelope addressed by key identifier.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Quatezo.Security.Certificates;
using Quatezo.Security.Cryptography.Pkcs;
using Xunit;

namespace Quatezo.Tests
{
	// The rules the CMS classes rest on: DER and BER of the ASN.1 types they use, algorithm identifiers, and how
	// signers and recipients are matched to certificates.
	[Collection("cms")]
	public class CmsRuleTests
	{
		private readonly CmsCertificates _peer;

		public CmsRuleTests(CmsCertificates peer)
		{
			_peer = peer;
		}

		/// <summary>
		/// Takes two hex characters per byte. A trailing odd character is dropped by the integer
		/// division, and the empty string gives an empty array.
		/// </summary>
		private static byte[] Hex(string hex)
		{
			return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
		}

		private static string Hex(byte[] bytes)
		{
			// BitConverter writes bytes as "0A-FF"; removing the dashes gives the uppercase form
			// the expected strings use.
			return BitConverter.ToString(bytes).Replace("-", "");
		}

		/// <summary>
		/// DER length rules: up to 127 fits in the length byte itself. Above that, 0x80 plus the
		/// count of length bytes comes first. For 256, 82 says two bytes follow, then 01 00. The
		/// content is 0, 1, 2, ... cast to bytes, wrapping at 256.
		/// </summary>
		[Theory]
		[InlineData(0, "0400")]
		[InlineData(127, "047F")]
		[InlineData(128, "048180")]
		[InlineData(255, "0481FF")]
		[InlineData(256, "04820100")]
		[InlineData(65536, "0483010000")]
		public void LengthsAreWrittenInTheShortestFormAndReadBack(int length, string header)
		{
			byte[] value = Enumerable.Range(0, length).Select(i => (byte)i).ToArray();
			byte[] encoded = AsnEncodingContext.GetEncoded(new AsnOctetString(value, false));
			Assert.Equal(header, Hex(encoded.Take(header.Length / 2).ToArray()));
			// The total size is header plus content, so neither padding nor an end marker was
			// added.
			Assert.Equal(header.Length / 2 + length, encoded.Length);
			var read = new AsnOctetString();
			AsnSerializer.Deserialize(read, encoded);
			Assert.Equal(value, read.Value);
		}

		// EncapsulatedContentInfo {data, [0] EXPLICIT OCTET STRING "ABCD"}, in BER as a streaming writer makes it.
		[Theory]
		[InlineData("3080" + "06092A864886F70D010701" + "A080" + "2480" + "04024142" + "2480" + "040143" + "0000" + "040144" + "0000" + "0000" + "0000")]
		[InlineData("301B" + "06092A864886F70D010701" + "A00E" + "240C" + "04024142" + "2403" + "040143" + "040144")]
		[InlineData("3080" + "06092A864886F70D010701" + "A006" + "040441424344" + "0000")]
		public void BerWithIndefiniteLengthsAndConstructedStringsIsRead(string ber)
		{
			// The three inputs are: OCTET STRING chunks "AB", "C" and "D" inside constructed
			// strings with indefinite lengths ended by 0000; the same with definite lengths; and
			// one primitive string under an indefinite outer SEQUENCE. All must read as the single
			// content "ABCD".
			var content = new ContentInfoContainer();
			AsnSerializer.Deserialize(content, Hex(ber));
			Assert.Equal("1.2.840.113549.1.7.1", content.ContentType.Oid.Value);
			Assert.Equal("ABCD", System.Text.Encoding.ASCII.GetString(content.Content));
			// Re-encoding gives DER whatever the input form: definite lengths and one primitive
			// string. The length 0x13 = 19 is the 11-byte OID plus the 8-byte [0] holding 04 04 41
			// 42 43 44.
			Assert.Equal("301306092A864886F70D010701A006040441424344", Hex(AsnEncodingContext.GetEncoded(content)));
		}

		[Fact]
		public void TruncatedAndOverlongEncodingsAreRefused()
		{
			// In order: no bytes; a tag without a length; a length of 5 with only 3 bytes; an
			// indefinite constructed string missing its 0000 end; a five-byte length beyond 32
			// bits; and an indefinite length on a primitive string.
			foreach (string bad in new[] { "", "04", "0405414243", "2480040141", "04850100000000", "0480" })
			{
				Assert.Throws<CryptographicException>(() => AsnSerializer.Deserialize(new AsnOctetString(), Hex(bad)));
			}
		}

		[Theory]
		[InlineData("1.2.840.113549", "06062A864886F70D")]
		[InlineData("2.999.3", "0603883703")]
		[InlineData("2.25.329800735698586629295641978511506172918", "06146983F09DA7EBCFDEE0C7A1A7B2C0948CC8F9D776")]
		public void ObjectIdentifiersWithLargeArcsRoundTrip(string oid, string der)
		{
			// For 2.999.3 the first two arcs merge as 2*40+999 = 1079. That is written base-128
			// with the high bit set on every byte but the last: 1079 = 8*128+55 gives 88 37. The
			// 2.25 arc exceeds 64 bits, so round-tripping it needs arithmetic wider than a long.
			Assert.Equal(der, Hex(AsnEncodingContext.GetEncoded(new AsnObjectIdentifier(oid))));
			var read = new AsnObjectIdentifier();
			AsnSerializer.Deserialize(read, Hex(der));
			Assert.Equal(oid, read.Oid.Value);
		}

		[Theory]
		[InlineData(0, "020100")]
		[InlineData(127, "02017F")]
		[InlineData(128, "02020080")]
		[InlineData(256, "02020100")]
		[InlineData(-1, "0201FF")]
		[InlineData(-128, "020180")]
		[InlineData(-129, "0202FF7F")]
		[InlineData(int.MinValue, "020480000000")]
		public void IntegersCarryTheirSignByte(int value, string der)
		{
			// DER integers are two's complement in the fewest bytes. 128 needs a leading 00 to
			// stay positive, -129 takes FF 7F, and int.MinValue fills four bytes.
			Assert.Equal(der, Hex(AsnEncodingContext.GetEncoded(new AsnInteger(value))));
			var read = new AsnInteger();
			AsnSerializer.Deserialize(read, Hex(der));
			Assert.Equal(value, read.ToInt32());
		}

		[Fact]
		public void SetElementsAreWrittenInDerOrder()
		{
			var digests = new DigestAlgorithmIdentifiers();
			digests.Add(new PkcsAlgorithmIdentifier(new PkcsObjectIdentifier("2.16.840.1.101.3.4.2.1")));
			digests.Add(new PkcsAlgorithmIdentifier(new PkcsObjectIdentifier("1.3.14.3.2.26")));
			// SET OF elements are sorted by their encoded bytes, not kept in insertion order. The
			// 9-byte element (07 after 30) comes before the 13-byte one (0B), though it was added
			// second. The SET length is 0x16 = 22 = 9 + 13.
			Assert.Equal("3116" + "300706052B0E03021A" + "300B0609608648016503040201", Hex(AsnEncodingContext.GetEncoded(digests)));
		}

		// The identifier made for a new content key carries the IV (and for RC2 the version that stands for the key
		// length); read back, it gives the same cipher.
		[Theory]
		[InlineData("1.2.840.113549.3.7", 0, 192, 8, null)]
		[InlineData("2.16.840.1.101.3.4.1.2", 0, 128, 16, null)]
		[InlineData("2.16.840.1.101.3.4.1.42", 0, 256, 16, null)]
		[InlineData("1.2.840.113549.3.2", 40, 40, 8, "0202" + "00A0")]
		[InlineData("1.2.840.113549.3.2", 64, 64, 8, "0201" + "78")]
		[InlineData("1.2.840.113549.3.2", 128, 128, 8, "0201" + "3A")]
		public void ContentEncryptionIdentifiersCarryTheIvAndRc2Version(string oid, int keyLength, int keySize, int ivLength, string rc2Version)
		{
			SymmetricAlgorithm cipher;
			PkcsAlgorithmIdentifier identifier;
			// With key length 0 the cipher takes the size its OID fixes (the keySize column); for
			// RC2 the given key length is kept.
			PkcsAlgorithmIdentifier.CreateContentEncryptionAlgorithm(new PkcsObjectIdentifier(oid), keyLength, out cipher, out identifier);
			Assert.Equal(keySize, cipher.KeySize);
			Assert.Equal(ivLength, cipher.IV.Length);
			string parameters = Hex(identifier.Parameters);
			// Other ciphers carry the IV as a bare OCTET STRING. RC2 wraps a version INTEGER and
			// the 8-byte IV in a SEQUENCE. For 40 bits that SEQUENCE length is 8 + 2 + 4 = 14,
			// written 0E.
			Assert.Equal(rc2Version == null ? "04" + ivLength.ToString("X2") + Hex(cipher.IV) : "30" + (ivLength + 2 + rc2Version.Length / 2).ToString("X2") + rc2Version + "0408" + Hex(cipher.IV), parameters);

			var read = new PkcsAlgorithmIdentifier();
			AsnSerializer.Deserialize(read, AsnEncodingContext.GetEncoded(identifier));
			// Reading the identifier back must rebuild a cipher of the same type and IV. For RC2,
			// EffectiveKeySize shows the version was turned back into the right bit count.
			SymmetricAlgorithm again = read.CreateSymmetricAlgorithm(keySize);
			Assert.Equal(cipher.GetType(), again.GetType());
			Assert.Equal(cipher.IV, again.IV);
			Assert.Equal(keySize, again.KeySize);
			if (again is RC2)
			{
				Assert.Equal(keySize, ((RC2)again).EffectiveKeySize);
			}
		}

		[Theory]
		[InlineData("1.2.840.113549.2.5", HashAlgorithmType.MD5, "Unknown")]
		[InlineData("1.3.14.3.2.26", HashAlgorithmType.SHA1, "Unknown")]
		[InlineData("2.16.840.1.101.3.4.2.3", HashAlgorithmType.SHA512, "Unknown")]
		[InlineData("1.2.840.113549.1.1.11", HashAlgorithmType.SHA256, "Rsa")]
		[InlineData("1.2.840.113549.1.1.12", HashAlgorithmType.SHA384, "Rsa")]
		[InlineData("1.2.840.10040.4.3", HashAlgorithmType.SHA1, "Dsa")]
		public void AlgorithmIdentifiersNameTheirHashAndKey(string oid, HashAlgorithmType hash, string key)
		{
			// Plain digest OIDs name a hash but no key ("Unknown"); signature OIDs name both.
			var identifier = new PkcsAlgorithmIdentifier(new PkcsObjectIdentifier(oid));
			Assert.Equal(hash, identifier.GetHashAlgorithm());
			Assert.Equal(key, identifier.GetKeyAlgorithm().ToString());
			// DigestOf must map the created hash object back to the same enum value, so the two
			// lookups agree.
			Assert.Equal(hash, Quatezo.Security.ManagedRsa.DigestOf(identifier.CreateHashAlgorithm()));
			// For an identifier that names no hash, GetHashAlgorithm throws while
			// CreateHashAlgorithm returns null; callers must handle both.
			Assert.Throws<CryptographicException>(() => new PkcsAlgorithmIdentifier(new PkcsObjectIdentifier("1.2.840.113549.1.1.1")).GetHashAlgorithm());
			Assert.Null(new PkcsAlgorithmIdentifier(new PkcsObjectIdentifier("1.2.840.113549.1.1.1")).CreateHashAlgorithm());
		}

		[Fact]
		public void CertificatesAreMatchedByIssuerAndSerialNumberOrKeyIdentifier()
		{
			CertificateWrapper alice = _peer.Certificate("alice"), bob = _peer.Certificate("bob");
			// 0x8A01 has its top bit set, so the DER serial keeps a 00 sign byte. Matching
			// compares these exact bytes, so the serial without that byte finds nothing.
			Assert.Equal(new byte[] { 0x00, 0x8A, 0x01 }, alice.GetSerialNumber());
			var certificates = new CertificateCollection();
			certificates.Add(bob);
			certificates.Add(alice);
			using (var store = new CertificateStore(certificates))
			{
				Assert.Same(alice, store.FindCertificates(alice.GetIssuerName(), new byte[] { 0x00, 0x8A, 0x01 }, 0).Single());
				Assert.Empty(store.FindCertificates(alice.GetIssuerName(), new byte[] { 0x8A, 0x01 }, 0));
				// Each self-signed certificate is its own issuer, so bob's issuer paired with
				// alice's serial matches neither certificate.
				Assert.Empty(store.FindCertificates(bob.GetIssuerName(), alice.GetSerialNumber(), 0));
				Assert.Same(bob, store.FindCertificates(CertificateFindType.SubjectKeyIdentifier, bob.GetSubjectKeyIdentifier(), 0).Single());
			}

			// openssl names the recipient by key identifier: the store search by key identifier finds alice's key.
			_peer.OpenSsl("cms -encrypt -binary -keyid -in body.txt -outform DER -out keyid.p7m -aes128 alice.pem");
			var opened = new EnvelopedData();
			opened.Decode(File.ReadAllBytes(_peer.PathOf("keyid.p7m")));
			// With -keyid, openssl names the recipient by subject key identifier instead of issuer
			// and serial. Decrypt must then find alice's installed key by that identifier.
			Assert.Equal(SubjectIdentifierType.SubjectKeyIdentifier, ((RecipientInfo)opened.RecipientInfos[0]).RecipientIdentifier.Type);
			opened.Decrypt();
			Assert.Equal(CmsCertificates.Body, opened.ContentInfo.Content);
		}
	}
}
