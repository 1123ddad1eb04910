/*
 * Produces a pseudorandom byte stream from a secret and a salt by chaining keyed hashes. Each
 * round rehashes a running value, hashes that together with the salt, and appends the output to a
 * buffer. Requested bytes are then taken from the front of that buffer.
 */
using System;

    internal class Quatezo_RH : System.Security.Cryptography.DeriveBytes
    {
        private byte[] current;
        private byte[] seed;
        private byte[] block;
        private System.Security.Cryptography.KeyedHashAlgorithm hmac;
        private Quatezo_WH buffer = new Quatezo_WH ();

        public Quatezo_RH(Type hashType, byte [] secret, byte [] salt)
        {
            seed = salt;

            hmac = new Quatezo_ZD (hashType);
            hmac.Key = secret;

            // Sized for one keyed-hash output followed by the salt; with a 160-bit hash and an
            // 8-byte salt that is 20 + 8 = 28 bytes.
            block = new byte [hmac.HashSize / 8 + salt.Length];
            Reset ();
        }

                        public override void Reset ()
        {
            buffer.Quatezo_UAD(); // reset the buffer
            // Restarting the chain from the salt makes the next GetBytes call begin the stream
            // again.
            current = seed;
        }

        public override byte[] GetBytes (int cb)
        {
            // Rounds run only until enough bytes are buffered, and any surplus from the last round
            // stays for the next call.
            while (buffer.Length < cb) {
                current = hmac.ComputeHash (current);
                Array.Copy (current, 0, block, 0, current.Length);
                Array.Copy (seed, 0, block, current.Length, seed.Length);
                
                byte[] hash = hmac.ComputeHash(block);
                buffer.Write (hash, 0, hash.Length);
            }
            
            byte[] result = buffer.Quatezo_LIE (0, cb);
            buffer.Quatezo_NIE (cb); // left shift the Buffer
            return result;
        }
        
                        public void Quatezo_UAD()
        {
            current = null;
            seed = null;
            block = null;
        }
    }
