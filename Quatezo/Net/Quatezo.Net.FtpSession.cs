/*
 * Derives a lowercase hex string from a seed and pass phrase. The lowercased seed is joined with
 * the pass phrase, hashed, and each digest is folded to 8 bytes by XORing its first and second 8
 * bytes. The hash must produce at least 16 bytes.
 */
using System;
using System.Net.Sockets;
using Quatezo.IO;

namespace Quatezo.Net
{
	internal class FtpSession
	{

		public static string Digest(System.Security.Cryptography.HashAlgorithm hash, int iterations, string passPhrase, string seed)
		{
			byte[] passPhraseBuf = System.Text.Encoding.Default.GetBytes(passPhrase);
			byte[] seedBuf = System.Text.Encoding.Default.GetBytes(seed.ToLower(System.Globalization.CultureInfo.InvariantCulture));

			byte[] buf = new byte[seedBuf.Length + passPhraseBuf.Length];

			seedBuf.CopyTo(buf, 0);
			passPhraseBuf.CopyTo(buf, seedBuf.Length);
			seedBuf = buf;

			// The loop hashes iterations+1 times; with iterations 0 it hashes once.
			for (int i = 0; i <= iterations; i++)
			{
				byte[] buf2 = hash.ComputeHash(seedBuf);
				seedBuf = new byte[8];

				for (int j = 0; j < 8; j++)
				{
					seedBuf[j] = (byte)(buf2[j] ^ buf2[j + 8]);
				}
			}

			return BitConverter.ToString(seedBuf).Replace("-", "").ToLower(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
