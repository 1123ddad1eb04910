namespace Quatezo.Security.Certificates
{
	using System;
	using System.Collections.Generic;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// A certificate store: one of the system's (X509Store) or the certificates of a message.
	/// </summary>
	internal class Quatezo_OC : IDisposable
	{
		private readonly X509Store store;
		private readonly string name;
		private readonly List<Quatezo_XB> entries = new List<Quatezo_XB>();

		public Quatezo_OC(Quatezo_SC location)
		{
			store = Open(location);
			name = store.Name;
			foreach (X509Certificate2 certificate in store.Certificates)
			{
				entries.Add(new Quatezo_XB(certificate, this));
			}
		}

		public Quatezo_OC(Quatezo_EC certificates)
		{
			foreach (Quatezo_XB certificate in certificates)
			{
				entries.Add(certificate);
			}
		}

		public Quatezo_OC(string name, IntPtr handle)
		{
			store = new X509Store(handle);
			this.name = name;
			foreach (X509Certificate2 certificate in store.Certificates)
			{
				entries.Add(new Quatezo_XB(certificate, this));
			}
		}

		/// <summary>
		/// True when the store exists.
		/// </summary>
		public static bool Quatezo_DDD(Quatezo_SC location)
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

		private static X509Store Open(Quatezo_SC location)
		{
			X509Store opened;
			switch (location)
			{
				case Quatezo_SC.B:
					opened = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
					break;
				case Quatezo_SC.F:
					opened = new X509Store(StoreName.My, StoreLocation.CurrentUser);
					break;
				case Quatezo_SC.H:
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
		public string Quatezo_RS
		{
			get { return name; }
		}

		/// <summary>
		/// The native store handle; zero for the certificates of a message.
		/// </summary>
		public IntPtr Quatezo_BDD
		{
			get { return store == null ? IntPtr.Zero : store.StoreHandle; }
		}

		public IntPtr Quatezo_JVC
		{
			get { return Quatezo_BDD; }
		}

		internal X509Certificate2Collection Certificates
		{
			get
			{
				X509Certificate2Collection certificates = new X509Certificate2Collection();
				foreach (Quatezo_XB entry in entries)
				{
					certificates.Add(entry.Certificate);
				}
				return certificates;
			}
		}

		/// <summary>
		/// The certificates of this issuer (compared as names) with this serial number.
		/// </summary>
		public Quatezo_XB[] Quatezo_C5C(DistinguishedName issuer, byte[] serialNumber, Quatezo_PC flags)
		{
			string issuerName = issuer.ToString();
			return entries.FindAll(delegate(Quatezo_XB entry)
			{
				return AsnInteger.AreEqual(serialNumber, entry.Quatezo_L6C()) && entry.Quatezo_S5C() == issuerName;
			}).ToArray();
		}

		/// <summary>
		/// The certificates with this subject key identifier.
		/// </summary>
		public Quatezo_XB[] Quatezo_C5C(Quatezo_QC findType, byte[] value, Quatezo_PC flags)
		{
			return entries.FindAll(delegate(Quatezo_XB entry)
			{
				return AsnInteger.AreEqual(value, entry.Quatezo_X5C());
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
