using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Quatezo.Security.Certificates;
using Xunit;

namespace Quatezo.Tests
{
	// RSA certificates made by openssl at test time: alice (serial 0x8A01, whose INTEGER needs a sign byte) and bob have
	// their keys in the current user's personal store (on Mono: certmgr -add and -importKey, legacy PKCS#12); carol's
	// is nowhere. The store is left as it was found.
	public class CmsCertificates : IDisposable
	{
		public static readonly byte[] Body = Encoding.ASCII.GetBytes("Content-Type: text/plain\r\n\r\nSigned and sealed.\r\n");

		public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cms-" + Guid.NewGuid().ToString("N"))).FullName;
		private readonly string _keyPairs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "keypairs");
		private readonly List<string> _keyPairsMade = new List<string>();
		private readonly List<string> _installed = new List<string>();

		public CmsCertificates()
		{
			File.WriteAllBytes(PathOf("body.txt"), Body);
			Make("alice", " -set_serial 0x8A01");
			Make("bob", "");
			Make("carol", "");
			foreach (string name in new[] { "alice", "bob" })
			{
				_installed.Add(name);
				// Mono's store finds no key whose private exponent is shorter than the modulus (about one key in ten
				// from OpenSSL 3): such a key is made again.
				while (true)
				{
					Run("certmgr", "-add -c My " + name + ".cer");
					string[] before = KeyPairs();
					Run("certmgr", "-importKey -c -p pw My " + name + ".pfx");
					_keyPairsMade.AddRange(KeyPairs().Except(before));
					if (HasKey(name)) break;
					Remove(name);
					Make(name, name == "alice" ? " -set_serial 0x8A01" : "");
				}
			}
		}

		// Files of the keys in the store; other runs may add theirs meanwhile.
		private string[] KeyPairs()
		{
			return Directory.Exists(_keyPairs) ? Directory.GetFiles(_keyPairs) : new string[0];
		}

		private bool HasKey(string name)
		{
			var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);
			string thumbprint = new X509Certificate2(PathOf(name + ".cer")).Thumbprint;
			bool found = store.Certificates.Cast<X509Certificate2>().Any(c => c.Thumbprint == thumbprint && c.HasPrivateKey);
			store.Close();
			return found;
		}

		private void Remove(string name)
		{
			var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			store.Remove(new X509Certificate2(PathOf(name + ".cer")));
			store.Close();
		}

		public string PathOf(string file)
		{
			return Path.Combine(Dir, file);
		}

		// The certificate alone, as Smime hands it on.
		internal CertificateWrapper Certificate(string name)
		{
			return new CertificateWrapper(File.ReadAllBytes(PathOf(name + ".cer")));
		}

		private void Make(string name, string options)
		{
			OpenSsl("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=" + name + "/emailAddress=" + name + "@example.test" + options + " -keyout " + name + ".key -out " + name + ".pem");
			OpenSsl("x509 -in " + name + ".pem -outform DER -out " + name + ".cer");
			OpenSsl("pkcs12 -export -legacy -in " + name + ".pem -inkey " + name + ".key -out " + name + ".pfx -passout pass:pw");
		}

		public void OpenSsl(string arguments)
		{
			Run("openssl", arguments);
		}

		private void Run(string program, string arguments)
		{
			var start = new ProcessStartInfo(program, arguments) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, program + " " + arguments + ": " + output);
			}
		}

		public void Dispose()
		{
			foreach (string name in _installed)
			{
				Remove(name);
			}
			foreach (string file in _keyPairsMade)
			{
				File.Delete(file);
			}
			Directory.Delete(Dir, true);
		}
	}

	[CollectionDefinition("cms")]
	public class CmsCollection : ICollectionFixture<CmsCertificates>
	{
	}
}
