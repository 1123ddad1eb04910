/*
 * Each test writes mail with the library or with openssl into the shared CmsCertificates folder
 * and reads the other side's result back. PathOf gives paths in that folder and OpenSsl runs a
 * command there, so file names such as entity.txt, signed.eml and the .pem and .key files stay
 * relative. Collection "cms" shares one CmsCertificates with every class in that collection, and
 * xUnit runs those classes one at a time, so fixed file names can be reused. Compose gives the
 * message each library test starts from.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Quatezo.Mail;
using Quatezo.Net.Mail;
using Quatezo.Security.Certificates;
using Quatezo.Security.Cryptography.Pkcs;
using Xunit;

namespace Quatezo.Tests
{
	// S/MIME on mail messages (Smime: sign, validate, encrypt, decrypt) against openssl cms and openssl smime, with the
	// keys of alice and bob in the current user's store (CmsCertificates); carol's key is nowhere.
	[Collection("cms")]
	public class SmimeTests
	{
		/// <summary>
		/// Non-ASCII letters and CRLF line ends are compared exactly after each round trip.
		/// </summary>
		private const string Text = "Grüße,\r\nthis text is signed and sealed.\r\n";
		// OpenSSL 3 keeps RC2 and DES in its legacy provider.
		private const string Providers = " -provider legacy -provider default";
		/// <summary>
		/// The shared fixture, handed in by xUnit through the collection.
		/// </summary>
		private readonly CmsCertificates _peer;

		public SmimeTests(CmsCertificates peer)
		{
			_peer = peer;
			// A ready MIME entity with its own Content-Type, which openssl signs or encrypts as it
			// is.
			File.WriteAllText(_peer.PathOf("entity.txt"), "Content-Type: text/plain; charset=utf-8\r\n\r\nFrom openssl.\r\n");
		}

		private X509Certificate2 Certificate(string name)
		{
			return new X509Certificate2(_peer.PathOf(name + ".cer"));
		}

		private static MailMessage Compose()
		{
			var message = new MailMessage();
			message.From = "alice@example.test";
			message.To = "bob@example.test";
			message.Bcc = "hidden@example.test";
			message.Subject = "Sealed";
			message.BodyText = Text;
			// Bytes 0 and 255 make the attachment binary.
			message.Attachments.Add(new Attachment(new MemoryStream(new byte[] { 0, 1, 2, 255 }), "data.bin", "application/octet-stream"));
			return message;
		}

		private MailMessage Load(string file)
		{
			var message = new MailMessage();
			message.Load(_peer.PathOf(file));
			return message;
		}

		private string Read(string file)
		{
			return File.ReadAllText(_peer.PathOf(file));
		}

		[Fact]
		public void SignedMessageVerifiesWithOpenSslAndOpenSslsValidates()
		{
			MailMessage message = Compose();
			Smime.Sign(message, HashAlgorithmType.SHA256, Certificate("alice"));
			// Signing leaves To and Bcc readable on the message.
			Assert.Equal("bob@example.test", message.To[0].Address);
			Assert.Equal("hidden@example.test", message.Bcc[0].Address);
			message.Save(_peer.PathOf("signed.eml"));
			_peer.OpenSsl("cms -verify -in signed.eml -CAfile alice.pem -out verified.eml");
			// openssl gives back the signed body: the text and the attachment, without the top fields.
			MailMessage verified = Load("verified.eml");
			Assert.Equal(Text, verified.BodyText);
			Assert.Equal("data.bin", verified.Attachments.Single().Name);
			// The signed body is an inner entity without a Subject field, so Subject reads empty;
			// the saved message keeps its own.
			Assert.Equal("", verified.Subject);
			Assert.Equal("Sealed", Load("signed.eml").Subject);

			_peer.OpenSsl("cms -sign -in entity.txt -signer bob.pem -inkey bob.key -from bob@example.test -to alice@example.test -subject Hi -out bob.eml");
			// openssl's detached signature over entity.txt; the body read is the entity's text.
			MailMessage bobs = Load("bob.eml");
			Assert.Equal("From openssl.\r\n", bobs.BodyText);
			MailSignatureValidationResult result = Smime.Validate(bobs);
			// The signature holds; bob's self-signed certificate has no trusted root.
			Assert.True(result.IsSignatureValid);
			Assert.False(result.IsValid);
			Assert.Equal(SignatureValidationStatus.CertificateNotValid, result.Status);
			Assert.Equal(CertificateVerificationStatus.UntrustedRoot, result.CertificateStatus);
			Assert.Equal("bob", result.SignerCertificates.Single().GetNameInfo(X509NameType.SimpleName, false));

			// One letter changed in the signed text.
			File.WriteAllText(_peer.PathOf("changed.eml"), Read("bob.eml").Replace("From openssl.", "From 0penssl."));
			result = Smime.Validate(Load("changed.eml"));
			Assert.False(result.IsSignatureValid);
			// Status is a flags value: both the signature and the untrusted certificate fail.
			Assert.Equal(SignatureValidationStatus.SignatureNotValid | SignatureValidationStatus.CertificateNotValid, result.Status);
		}

		[Fact]
		public void EncryptedMessageOpensWithOpenSslAndOpenSslsDecrypts()
		{
			// openssl cipher names in the order of the enum's members.
			var ciphers = new[] { "des3", "des", "rc2-40", "rc2-64", "rc2", "aes128", "aes192", "aes256" };
			Assert.Equal(ciphers.Length, Enum.GetValues(typeof(MessageEncryptionAlgorithm)).Length);
			foreach (MessageEncryptionAlgorithm algorithm in Enum.GetValues(typeof(MessageEncryptionAlgorithm)))
			{
				MailMessage message = Compose();
				Smime.Encrypt(message, algorithm, Certificate("alice"), Certificate("bob"));
				// After encryption the body is in the enveloped data, not in BodyText.
				Assert.Null(message.BodyText);
				message.Save(_peer.PathOf("sealed.eml"));
				Assert.DoesNotContain("signed and sealed", Read("sealed.eml"));
				foreach (string recipient in new[] { "alice", "bob" })
				{
					_peer.OpenSsl("cms -decrypt" + Providers + " -in sealed.eml -recip " + recipient + ".pem -inkey " + recipient + ".key -out opened.eml");
					Assert.Equal(Text, Load("opened.eml").BodyText);
				}

				// The enum value is used as an index, so the members run from 0 in this order; the
				// count check above matches the lengths.
				string cipher = ciphers[(int) algorithm];
				// Encrypted to alice and carol; alice's key in the store is enough even though
				// carol's is absent.
				_peer.OpenSsl("cms -encrypt" + Providers + " -in entity.txt -" + cipher + " -from bob@example.test -subject Hi -out openssl.eml alice.pem carol.pem");
				MailMessage opened = Load("openssl.eml");
				Smime.Decrypt(opened);
				Assert.Equal("From openssl.\r\n", opened.BodyText);
				Assert.Equal("Hi", opened.Subject);
			}

			_peer.OpenSsl("cms -encrypt -in entity.txt -aes256 -out carol.eml carol.pem");
			MailMessage carols = Load("carol.eml");
			// With carol as the only recipient, no key in the store opens it.
			Assert.Equal("Cannot retrieve the symmetric key.", Assert.Throws<CryptographicException>(() => Smime.Decrypt(carols)).Message);
		}

		[Fact]
		public void SignedThenEncryptedMessageDecryptsAndValidates()
		{
			MailMessage message = Compose();
			Smime.Sign(message, HashAlgorithmType.SHA256, Certificate("alice"));
			// Encrypting a signed message wraps the signed entity, so openssl must decrypt and
			// then verify.
			Smime.Encrypt(message, MessageEncryptionAlgorithm.AES256, Certificate("bob"));
			message.Save(_peer.PathOf("both.eml"));
			_peer.OpenSsl("cms -decrypt -in both.eml -recip bob.pem -inkey bob.key -out signed.eml");
			_peer.OpenSsl("cms -verify -in signed.eml -CAfile alice.pem -out verified.eml");
			Assert.Equal(Text, Load("verified.eml").BodyText);

			MailMessage read = Load("both.eml");
			// Decrypt exposes the signed content, which Validate then checks.
			Smime.Decrypt(read);
			Assert.Equal(Text, read.BodyText);
			MailSignatureValidationResult result = Smime.Validate(read);
			Assert.True(result.IsSignatureValid);
			Assert.Equal("alice", result.SignerCertificates.Single().GetNameInfo(X509NameType.SimpleName, false));
			// Saved decrypted, the signed content is written as it was signed.
			read.Save(_peer.PathOf("decrypted.eml"));
			_peer.OpenSsl("cms -verify -in decrypted.eml -CAfile alice.pem -out verified.eml");
		}

		// Besides multipart/signed with application/pkcs7-signature, the older x-pkcs7 media types and signed-data
		// in application/pkcs7-mime (signature and content in one) are read.
		[Theory]
		[InlineData("smime -sign -signer bob.pem -inkey bob.key")]
		[InlineData("cms -sign -nodetach -signer bob.pem -inkey bob.key")]
		[InlineData("smime -sign -nodetach -signer bob.pem -inkey bob.key")]
		[InlineData("smime -encrypt -aes128")]
		public void OtherSmimeFormsAreRead(string command)
		{
			// Encryption needs a recipient certificate; the signing commands name their signer in
			// the command itself.
			_peer.OpenSsl(command + " -in entity.txt -subject Hi -out other.eml" + (command.Contains("-encrypt") ? " alice.pem" : ""));
			MailMessage message = Load("other.eml");
			if (command.Contains("-encrypt"))
			{
				Smime.Decrypt(message);
				Assert.Equal("From openssl.\r\n", message.BodyText);
			}
			else
			{
				Assert.True(Smime.Validate(message).IsSignatureValid);
			}
		}

		// micalg names the hash of the signature (RFC 8551 3.5.3.2).
		[Theory]
		[InlineData(HashAlgorithmType.MD5, "md5")]
		[InlineData(HashAlgorithmType.SHA1, "sha-1")]
		[InlineData(HashAlgorithmType.SHA256, "sha-256")]
		[InlineData(HashAlgorithmType.SHA384, "sha-384")]
		[InlineData(HashAlgorithmType.SHA512, "sha-512")]
		public void SignatureNamesItsHash(HashAlgorithmType hash, string micalg)
		{
			MailMessage message = Compose();
			Smime.Sign(message, hash, Certificate("alice"));
			var written = new MemoryStream();
			message.Save(written);
			// The micalg value ends its header line, so the CRLF pins the whole name.
			Assert.Contains("micalg=" + micalg + "\r\n", Encoding.ASCII.GetString(written.ToArray()));
			Assert.True(Smime.Validate(message).IsSignatureValid);
		}

		[Fact]
		public void SmimeRefusesWhatItCannotDo()
		{
			MailMessage message = Compose();
			// Each refusal is first checked on a fresh message that is neither signed nor
			// encrypted.
			Assert.Equal(MailStrings.CannotValidateUnsignedMessage, Assert.Throws<MailException>(() => Smime.Validate(message)).Message);
			Assert.Equal(MailStrings.MessageNotEncrypted, Assert.Throws<MailException>(() => Smime.Decrypt(message)).Message);
			// Sign and Encrypt with no certificates at all.
			Assert.Equal(MailStrings.SignersRequired, Assert.Throws<ArgumentException>(() => Smime.Sign(message)).Message);
			Assert.Equal(MailStrings.RecipientsRequired, Assert.Throws<ArgumentException>(() => Smime.Encrypt(message)).Message);
			// 99 is not a member of the enum.
			Assert.Equal(MailStrings.InvalidEncryptionAlgorithm, Assert.Throws<ArgumentException>(() => Smime.Encrypt(message, (MessageEncryptionAlgorithm) 99, Certificate("bob"))).Message);
			// Without the signer's private key the message stays as it was.
			Assert.Equal("The private key of the signer's certificate was not found.", Assert.Throws<CryptographicException>(() => Smime.Sign(message, Certificate("carol"))).Message);
			Assert.Equal(Text, message.BodyText);

			// Once signed, signing again is refused, as are saving or encrypting after the body
			// has changed.
			Smime.Sign(message, Certificate("alice"));
			Assert.Equal(MailStrings.MessageAlreadySigned, Assert.Throws<MailException>(() => Smime.Sign(message, Certificate("alice"))).Message);
			message.BodyText = "changed";
			Assert.Equal(MailStrings.SignedContentModified, Assert.Throws<MailException>(() => message.Save(new MemoryStream())).Message);
			Assert.Equal(MailStrings.SignedContentModified, Assert.Throws<MailException>(() => Smime.Encrypt(message, Certificate("bob"))).Message);

			message = Compose();
			// Encrypting twice is refused.
			Smime.Encrypt(message, Certificate("bob"));
			Assert.Equal(MailStrings.MessageAlreadyEncrypted, Assert.Throws<MailException>(() => Smime.Encrypt(message, Certificate("bob"))).Message);
		}
	}
}
