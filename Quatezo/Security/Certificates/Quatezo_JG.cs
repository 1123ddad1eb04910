namespace Quatezo.Security.Certificates
{
	using System.Security.Cryptography;
	using Quatezo.Security.Cryptography.Pkcs;

	/// <summary>
	/// SubjectPublicKeyInfo: the key algorithm and the key as a BIT STRING.
	/// </summary>
	internal class Quatezo_JG : Quatezo_GB
	{
		private Quatezo_SE algorithm;
		private Quatezo_UB publicKey;

		public Quatezo_JG()
		{
		}

		public Quatezo_JG(RSAParameters parameters)
		{
			algorithm = new Quatezo_SE(new Quatezo_GE("1.2.840.113549.1.1.1"), new byte[] { 5, 0 });
			Integers key = new Integers();
			key.Quatezo_L5C(new Quatezo_NB(Signed(parameters.Modulus)));
			key.Quatezo_L5C(new Quatezo_NB(Signed(parameters.Exponent)));
			publicKey = new Quatezo_UB(Quatezo_LB.Quatezo_U2C(key), 0);
		}

		/// <summary>
		/// The RSA key: RSAPublicKey {modulus, publicExponent}.
		/// </summary>
		public RSAParameters Quatezo_P4C()
		{
			Integers key = new Integers();
			Quatezo_JB.Quatezo_A2C(key, publicKey.Quatezo_J1C);
			if (key.Count != 2)
			{
				throw new CryptographicException("Invalid RSA public key.");
			}
			RSAParameters parameters = new RSAParameters();
			parameters.Modulus = Unsigned(key[0], 0);
			parameters.Exponent = Unsigned(key[1], 0);
			return parameters;
		}

		/// <summary>
		/// The DSA key: the domain {p, q, g} in the algorithm parameters, y in the BIT STRING.
		/// </summary>
		public DSAParameters Quatezo_S4C()
		{
			if (algorithm.Parameters == null)
			{
				throw new CryptographicException("DSA public key without domain parameters.");
			}
			Integers domain = new Integers();
			Quatezo_JB.Quatezo_A2C(domain, algorithm.Parameters);
			if (domain.Count != 3)
			{
				throw new CryptographicException("Invalid DSA domain parameters.");
			}
			Quatezo_NB y = new Quatezo_NB();
			Quatezo_JB.Quatezo_A2C(y, publicKey.Quatezo_J1C);
			DSAParameters parameters = new DSAParameters();
			parameters.P = Unsigned(domain[0], 0);
			parameters.Q = Unsigned(domain[1], 0);
			parameters.G = Unsigned(domain[2], parameters.P.Length);
			parameters.Y = Unsigned(y, parameters.P.Length);
			return parameters;
		}

		public byte[] Quatezo_U2C()
		{
			return Quatezo_LB.Quatezo_U2C(this);
		}

		/// <summary>
		/// Throws unless the key is one of a known algorithm that reads.
		/// </summary>
		public void Quatezo_N5C()
		{
			switch (algorithm.Quatezo_YBD())
			{
				case Quatezo_ZB.B:
					Quatezo_P4C();
					break;
				case Quatezo_ZB.C:
					Quatezo_S4C();
					break;
				case Quatezo_ZB.D:
					break;
				default:
					throw new CryptographicException("Unsupported public key algorithm (" + algorithm.Quatezo_U4C + ").");
			}
		}

		/// <summary>
		/// The magnitude of a positive INTEGER, left-padded with zeros to the length given.
		/// </summary>
		private static byte[] Unsigned(Quatezo_NB number, int length)
		{
			byte[] value = number.Quatezo_J1C;
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0)
			{
				start++;
			}
			byte[] result = new byte[System.Math.Max(length, value.Length - start)];
			System.Array.Copy(value, start, result, result.Length - (value.Length - start), value.Length - start);
			return result;
		}

		private static byte[] Signed(byte[] magnitude)
		{
			if (magnitude.Length > 0 && magnitude[0] < 0x80)
			{
				return magnitude;
			}
			byte[] value = new byte[magnitude.Length + 1];
			magnitude.CopyTo(value, 1);
			return value;
		}

		void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
		{
			Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
		}

		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
		{
			switch (index)
			{
				case 0:
					algorithm = new Quatezo_SE();
					return algorithm;
				case 1:
					publicKey = new Quatezo_UB();
					return publicKey;
				default:
					return null;
			}
		}

		void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
		{
		}

		void Quatezo_GB.Quatezo_I2B()
		{
			if (algorithm == null || publicKey == null)
			{
				throw new CryptographicException("Public key info does not contain an algorithm and a key.");
			}
		}

		void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
		{
			writer.Quatezo_P2C(algorithm, publicKey);
		}

		/// <summary>
		/// SEQUENCE OF INTEGER.
		/// </summary>
		private class Integers : Quatezo_QF, Quatezo_GB
		{
			public Integers()
				: base(Quatezo_FB.M)
			{
			}

			public new Quatezo_NB this[int index]
			{
				get { return (Quatezo_NB)base[index]; }
			}

			Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
			{
				Quatezo_NB number = new Quatezo_NB();
				Quatezo_L5C(number);
				return number;
			}
		}
	}
}
