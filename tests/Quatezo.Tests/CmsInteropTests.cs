/*
 * Checks, in both directions against the openssl command line tool, CMS signatures and envelopes
 * made by SignedData and EnvelopedData. Each test works in the shared fixture's temporary
 * directory: it writes DER there, runs openssl on it by name, and compares openssl's output with
 * the fixture's body. In the other direction, openssl writes the input and these classes read it.
 * Private keys for alice and bob come from the current user's store, where the fixture put them.
 * carol has none, so her envelope takes the failure path.
 */
using System.IO;
using System.Security.Cryptography;
using Quatezo.Security.Certificates;
using Quatezo.Security.Cryptography.Pkcs;
using Xunit;

namespace Quatezo.Tests
{
	// CMS signed and enveloped data (SignedData, EnvelopedData) against openssl cms, both ways; the private keys are the
	// ones in the current user's store.
	[Collection("cms")]
	public class CmsInteropTests
	{
		/// <summary>
		/// Shared fixture: xUnit builds it once for the whole "cms" collection, so every test here
		/// sees the same directory, files and installed keys.
		/// </summary>
		private readonly CmsCertificates _peer;

		public CmsInteropTests(CmsCertificates peer)
		{
			_peer = peer;
		}

		private byte[] Read(string file)
		{
			return File.ReadAllBytes(_peer.PathOf(file));
		}

		[Fact]
		public void SignedDataVerifiesWithOpenSslAndOpenSslsVerifiesHere()
		{
			// Signs twice. Attached embeds the body in the signature. Detached leaves it out, so
			// openssl must be given body.txt with -content to verify.
			foreach (bool detached in new[] { false, true })
			{
				var signed = new SignedData(new ContentInfo(CmsCertificates.Body), detached);
				signed.SignerInfos.Add(new SignerInfo(_peer.Certificate("alice"), HashAlgorithmType.SHA256));
				signed.Sign();
				File.WriteAllBytes(_peer.PathOf("alice.p7s"), signed.Encode());
				// alice's certificate is self-signed, so her own PEM serves as the trust anchor.
				// openssl writes the content it verified, which must equal the body byte for byte.
				_peer.OpenSsl("cms -verify -binary -inform DER -in alice.p7s -CAfile alice.pem -out verified.txt" + (detached ? " -content body.txt" : ""));
				Assert.Equal(CmsCertificates.Body, Read("verified.txt"));
			}

			// openssl's own: attached and streamed (BER, indefinite lengths), and detached.
			_peer.OpenSsl("cms -sign -binary -stream -nodetach -in body.txt -signer bob.pem -inkey bob.key -outform DER -out bob.p7s");
			// A second openssl signature, detached and with a SHA-512 digest, is verified here
			// against the body given up front.
			_peer.OpenSsl("cms -sign -binary -in body.txt -signer bob.pem -inkey bob.key -md sha512 -outform DER -out bob-detached.p7s");
			var attached = new SignedData();
			attached.Decode(Read("bob.p7s"));
			Assert.Equal(CmsCertificates.Body, attached.ContentInfo.Content);
			// The two-argument Validate accepts bob's signature. The parameterless one reports an
			// invalid certificate with an untrusted root, since openssl made bob's certificate
			// self-signed.
			Assert.True(attached.Validate(true, CertificateVerificationOptions.Default).IsValid);
			SignatureValidationResult full = attached.Validate();
			Assert.Equal(SignatureValidationStatus.CertificateNotValid, full.Status);
			Assert.Equal(CertificateVerificationStatus.UntrustedRoot, full.CertificateStatus);

			// For detached data the content goes to the constructor, and Decode then supplies only
			// the signature.
			var separate = new SignedData(new ContentInfo(CmsCertificates.Body), true);
			separate.Decode(Read("bob-detached.p7s"));
			Assert.True(separate.Validate(true, CertificateVerificationOptions.Default).IsValid);

			// Flipping one bit of one content byte, with the signature unchanged, must fail the
			// signature rather than the certificate.
			byte[] changed = (byte[])CmsCertificates.Body.Clone();
			changed[changed.Length - 3] ^= 1;
			var forged = new SignedData(new ContentInfo(changed), true);
			forged.Decode(Read("bob-detached.p7s"));
			Assert.Equal(SignatureValidationStatus.SignatureNotValid, forged.Validate(true, CertificateVerificationOptions.Default).Status);
		}

		/// <summary>
		/// Each case pairs a content-encryption OID and key length (0 where the OID fixes the size,
		/// RC2's bit count otherwise) with openssl's option for the same cipher. The OID check at
		/// the end ties the two together.
		/// </summary>
		[Theory]
		[InlineData("1.2.840.113549.3.7", 0, "des3")]
		[InlineData("2.16.840.1.101.3.4.1.2", 0, "aes128")]
		[InlineData("2.16.840.1.101.3.4.1.22", 0, "aes192")]
		[InlineData("2.16.840.1.101.3.4.1.42", 0, "aes256")]
		[InlineData("1.2.840.113549.3.2", 128, "rc2")]
		[InlineData("1.2.840.113549.3.2", 64, "rc2-64")]
		[InlineData("1.2.840.113549.3.2", 40, "rc2-40")]
		[InlineData("1.3.14.3.2.7", 0, "des")]
		public void EnvelopedDataOpensWithOpenSslAndOpenSslsOpensHere(string oid, int keyLength, string cipher)
		{
			// OpenSSL 3 keeps RC2 and DES in its legacy provider.
			const string providers = " -provider legacy -provider default";
			var envelope = new EnvelopedData(new ContentInfo(CmsCertificates.Body), new PkcsObjectIdentifier(oid), keyLength);
			// With two recipients the content key is wrapped twice, so alice and bob can each open
			// the envelope with only their own key.
			envelope.RecipientInfos.Add(new KeyTransRecipientInfo(_peer.Certificate("alice")));
			envelope.RecipientInfos.Add(new KeyTransRecipientInfo(_peer.Certificate("bob")));
			envelope.Encrypt();
			File.WriteAllBytes(_peer.PathOf("sealed.p7m"), envelope.Encode());
			foreach (string recipient in new[] { "alice", "bob" })
			{
				_peer.OpenSsl("cms -decrypt" + providers + " -binary -inform DER -in sealed.p7m -recip " + recipient + ".pem -inkey " + recipient + ".key -out opened.txt");
				Assert.Equal(CmsCertificates.Body, Read("opened.txt"));
			}

			_peer.OpenSsl("cms -encrypt" + providers + " -binary -in body.txt -outform DER -out openssl.p7m -" + cipher + " alice.pem bob.pem");
			var opened = new EnvelopedData();
			opened.Decode(Read("openssl.p7m"));
			// Decrypt needs a recipient whose private key is in the current user's store. The
			// algorithm read back must be the one openssl was told to use.
			opened.Decrypt();
			Assert.Equal(oid, opened.ContentEncryptionAlgorithm.Oid.Value);
			Assert.Equal(CmsCertificates.Body, opened.ContentInfo.Content);
		}

		[Fact]
		public void EnvelopedDataForAnotherRecipientCannotBeOpened()
		{
			_peer.OpenSsl("cms -encrypt -binary -in body.txt -outform DER -out carol.p7m -aes256 carol.pem");
			var opened = new EnvelopedData();
			opened.Decode(Read("carol.p7m"));
			// carol's key was never installed, so no recipient has a private key, and Decrypt
			// fails with exactly this message.
			Assert.False(opened.HasPrivateKey);
			Assert.Equal("Cannot retrieve the symmetric key.", Assert.Throws<CryptographicException>(() => opened.Decrypt()).Message);
		}
	}
}
