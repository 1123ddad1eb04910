/*
 * Runs the Saml2Demo form's click handlers through Saml2DemoForm and checks the printed output and
 * the written files. Encrypted output is checked by its algorithm URI. For the block-cipher
 * methods, it is also decrypted with the shipped private key and compared with the source.
 * Decrypted output is parsed again and validated, and the last test relies on Restart to save
 * settings on close and load them on the next start.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using Quatezo.Saml2;
using Xunit;

namespace Quatezo.Tests
{
	// The Saml2Demo form's own click handlers, on a form shown under Xvfb, with its shipped Data folder and a
	// private settings store (XDG_CONFIG_HOME).
	public class Saml2DemoTests : IDisposable
	{
		private static readonly string Bin = Saml2DemoForm.Bin;
		private readonly Saml2DemoForm _demo = new Saml2DemoForm();

		private T Get<T>(string field) => _demo.Get<T>(field);

		// Calls the handler; an error box it opens fails the test with its text.
		private string Run(string handler)
		{
			string output = _demo.Run(handler);
			Assert.Empty(_demo.Errors);
			return output;
		}

		private static XmlElement Load(string file) => Saml2DemoForm.Load(file);

		private static int Count(string text, string part) => text.Split(new[] { part }, StringSplitOptions.None).Length - 1;

		[Fact]
		public void AssertionTabSignsEncryptsWrapsThenVerifiesDecryptsAndPrints()
		{
			string output = Run("btnTestAssertion_Click");
			// Each line must appear exactly twice, and no step may report a failure.
			Assert.Equal(2, Count(output, "Signature verified"));
			Assert.DoesNotContain("Failed", output);
			Assert.Equal(2, Count(output, "Subject name ID: alex.morgan@mail.example"));
			Assert.Equal(2, Count(output, "Authentication context: urn:oasis:names:tc:SAML:2.0:ac:classes:InternetProtocolPassword"));
			Assert.Equal(2, Count(output, "Attribute value: Alex"));
			Assert.Equal(2, Count(output, "Attribute value: Morgan"));
		}

		[Fact]
		public void EncryptingTabEncryptsTheChosenFileWithEachMethod()
		{
			// The array order matches the combo box entries, and each name is appended to the XML
			// Encryption namespace to form the expected Algorithm URI.
			string[] methods = { "tripledes-cbc", "kw-tripledes", "aes128-cbc", "kw-aes128", "aes192-cbc", "kw-aes192", "aes256-cbc", "kw-aes256" };
			var key = new X509Certificate2(Path.Combine(Bin, "Data/Saml2Decrypt/Pkey.pfx"), "password").PrivateKey;
			// The plaintext that each decrypted output must equal, loaded with the same Load as
			// the output files.
			string source = Load(Path.Combine(Bin, "Data/Saml2Encrypt/SignedSamlResponse.xml")).OuterXml;
			for (int i = 0; i < methods.Length; i++)
			{
				string file = Path.Combine(_demo.Dir, "enc" + i + ".xml");
				Get<ComboBox>("cbxEncryptType").SelectedIndex = i;
				Get<TextBox>("txtEncryptOutput").Text = file;
				Run("btnEncrypt_Click");
				XmlElement saved = Load(file);
				Assert.True(EncryptedAssertion.IsValid(saved));
				Assert.Equal("http://www.w3.org/2001/04/xmlenc#" + methods[i], ((XmlElement)saved.GetElementsByTagName("EncryptionMethod")[0]).GetAttribute("Algorithm"));
				// EncryptedXml finds no IV length for a key-wrap URI named as the data method, so only the others decrypt.
				if (!methods[i].StartsWith("kw-"))
					Assert.Equal(source, new EncryptedAssertion(saved).DecryptToXmlElement(key, null).OuterXml);
			}
		}

		[Fact]
		public void DecryptingTabDecryptsWithAutoDetectAndWithTheChosenMethod()
		{
			// Index 0 covers auto-detection and index 7 an explicitly chosen method.
			foreach (int type in new[] { 0, 7 })
			{
				string file = Path.Combine(_demo.Dir, "dec" + type + ".xml");
				Get<ComboBox>("cbxDecryptType").SelectedIndex = type;
				Get<TextBox>("txtDecryptFileOut").Text = file;
				Run("btnDecrypt_Click");
				var response = new Response(Load(file));
				// The decrypted response must still pass signature validation.
				Assert.True(response.Validate());
				Assert.Equal("Alex", response.GetAssertions()[0].GetAttributeValue("FirstName"));
			}
		}

		[Fact]
		public void SettingsSavedOnCloseComeBackOnTheNextStart()
		{
			Get<TextBox>("txtEncryptOutput").Text = "/data/out.xml";
			Get<ComboBox>("cbxEncryptType").SelectedIndex = 5;
			Get<TextBox>("txtDecryptPassword").Text = "secret";
			Get<ComboBox>("cbxDecryptType").SelectedIndex = 3;
			// Restart closes the form, saving its settings, and opens a new one that loads them.
			_demo.Restart();
			Assert.Equal("/data/out.xml", Get<TextBox>("txtEncryptOutput").Text);
			Assert.Equal(5, Get<ComboBox>("cbxEncryptType").SelectedIndex);
			Assert.Equal("secret", Get<TextBox>("txtDecryptPassword").Text);
			Assert.Equal(3, Get<ComboBox>("cbxDecryptType").SelectedIndex);
		}

		public void Dispose() => _demo.Dispose();
	}
}
