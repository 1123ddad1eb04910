namespace Quatezo.Security.Certificates
{
	using System;
	using System.Collections.Generic;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// A certificate store: one of the system's (X509Store) or the certificates of a message.
	/// </summary>
	internal class CertificateStore : IDisposable
	{
		private readonly X509Store store;
		private readonly string name;
		private readonly List<CertificateWrapper> entries = new List<CertificateWrapper>();

		public CertificateStore(CertificateStoreLocation location)
		{
			store = Open(location);
			name = store.Name;
			foreach (X509Certificate2 certificate in store.Certificates)
			{
				entries.Add(new CertificateWrapper(certificate, this));
			}
		}

		public CertificateStore(CertificateCollection certificates)
		{
			foreach (CertificateWrapper certificate in certificates)
			{
				entries.Add(certificate);
			}
		}

		public CertificateStore(string name, IntPtr handle)
		{
			store = new X509Store(handle);
			this.name = name;
			foreach (X509Certificate2 certificate in store.Certificates)
			{
				entries.Add(new CertificateWrapper(certificate, this));
			}
		}

		/// <summary>
		/// True when the store exists.
		/// </summary>
		public static bool Exists(CertificateStoreLocation location)
		{
			try
			{
				Open(location).Close();
				return true;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		private static X509Store Open(CertificateStoreLocation location)
		{
			X509Store opened;
			switch (location)
			{
				case CertificateStoreLocation.CurrentUserAddressBook:
					opened = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
					break;
				case CertificateStoreLocation.CurrentUserPersonal:
					opened = new X509Store(StoreName.My, StoreLocation.CurrentUser);
					break;
				case CertificateStoreLocation.LocalMachinePersonal:
					opened = new X509Store(StoreName.My, StoreLocation.LocalMachine);
					break;
				default:
					throw new ArgumentOutOfRangeException("location");
			}
			opened.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
			return opened;
		}

		/// <summary>
		/// The store's name; null for the certificates of a message.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The native store handle; zero for the certificates of a message.
		/// </summary>
		public IntPtr Handle
		{
			get { return store == null ? IntPtr.Zero : store.StoreHandle; }
		}

		internal X509Certificate2Collection Certificates
		{
			get
			{
				X509Certificate2Collection certificates = new X509Certificate2Collection();
				foreach (CertificateWrapper entry in entries)
				{
					certificates.Add(entry.Certificate);
				}
				return certificates;
			}
		}

		/// <summary>
		/// The certificates of this issuer (compared as names) with this serial number.
		/// </summary>
		public CertificateWrapper[] FindCertificates(DistinguishedName issuer, byte[] serialNumber, CertificateFindOptions flags)
		{
			string issuerName = issuer.ToString();
			return entries.FindAll(delegate(CertificateWrapper entry)
			{
				return AsnInteger.AreEqual(serialNumber, entry.GetSerialNumber()) && entry.GetIssuer() == issuerName;
			}).ToArray();
		}

		/// <summary>
		/// The certificates with this subject key identifier.
		/// </summary>
		public CertificateWrapper[] FindCertificates(CertificateFindType findType, byte[] value, CertificateFindOptions flags)
		{
			return entries.FindAll(delegate(CertificateWrapper entry)
			{
				return AsnInteger.AreEqual(value, entry.GetSubjectKeyIdentifier());
			}).ToArray();
		}

		public void Dispose()
		{
			if (store != null)
			{
				store.Close();
			}
		}
	}
}
