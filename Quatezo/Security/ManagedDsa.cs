namespace Quatezo.Security
{
	using System.Numerics;
	using System.Security.Cryptography;
	using Quatezo.Security.Cryptography.Pkcs;

	/// <summary>
	/// Managed DSA signature check with a public key.
	/// </summary>
	internal class ManagedDsa
	{
		private DSAParameters key;

		public void ImportParameters(DSAParameters parameters)
		{
			key = parameters;
		}

		/// <summary>
		/// True when the signature (DER: SEQUENCE {r, s}) is the key's signature of the hash of
		/// the data.
		/// </summary>
		public bool VerifyData(byte[] data, HashAlgorithm hash, byte[] signature)
		{
			DsaSignatureValue value = new DsaSignatureValue();
			AsnSerializer.Deserialize(value, signature);
			byte[] raw = value.ToRawSignature();
			int half = raw.Length / 2;
			byte[] rBytes = new byte[half];
			byte[] sBytes = new byte[half];
			System.Array.Copy(raw, 0, rBytes, 0, half);
			System.Array.Copy(raw, half, sBytes, 0, half);

			BigInteger p = ManagedRsa.ToInteger(key.P);
			BigInteger q = ManagedRsa.ToInteger(key.Q);
			BigInteger g = ManagedRsa.ToInteger(key.G);
			BigInteger y = ManagedRsa.ToInteger(key.Y);
			BigInteger r = ManagedRsa.ToInteger(rBytes);
			BigInteger s = ManagedRsa.ToInteger(sBytes);
			if (r.Sign <= 0 || r >= q || s.Sign <= 0 || s >= q)
			{
				return false;
			}

			// The leftmost bits of the hash, as many as q has.
			byte[] digest = hash.ComputeHash(data);
			int qBytes = key.Q.Length;
			while (qBytes > 0 && key.Q[key.Q.Length - qBytes] == 0)
			{
				qBytes--;
			}
			if (digest.Length > qBytes)
			{
				System.Array.Resize(ref digest, qBytes);
			}
			BigInteger z = ManagedRsa.ToInteger(digest);

			BigInteger w = BigInteger.ModPow(s, q - 2, q);
			BigInteger u1 = z * w % q;
			BigInteger u2 = r * w % q;
			BigInteger v = BigInteger.ModPow(g, u1, p) * BigInteger.ModPow(y, u2, p) % p % q;
			return v == r;
		}
	}
}
