/*
 * Computes an HMAC over SHA-1. The constructor folds the key into inner and outer 64-byte pad
 * blocks once, and ComputeHash reuses them, so one instance can sign many messages with the same
 * key.
 */
namespace System.Security.Cryptography
{
    class HMACSHA1 {
        private const int HASH_BLOCK_SIZE = 64;
        byte[] ipadkey = new byte[HASH_BLOCK_SIZE];
        byte[] opadkey = new byte[HASH_BLOCK_SIZE];

        public HMACSHA1(byte[] key) {
            // Keys over 64 bytes become their 20-byte SHA-1 digest; the copy loop then leaves the
            // rest of each zero-filled pad block at zero.
            if (key.Length > HASH_BLOCK_SIZE) {
                SHA1 sha = new SHA1CryptoServiceProvider();
                sha.ComputeHash(key);
                key = sha.Hash;
            }
            else if (key.Length < HASH_BLOCK_SIZE) {
                byte[] tmp = new byte[HASH_BLOCK_SIZE];
                for (int i = 0; i < key.Length; i++) {
                    tmp[i] = key[i];
                }
                key = tmp;
            }

            for (int i = 0; i < key.Length; i++) {
                ipadkey[i] = key[i];
                opadkey[i] = key[i];
            }

            // XOR with the HMAC inner (0x36) and outer (0x5c) pad bytes.
            for (int i = 0; i < HASH_BLOCK_SIZE; i++) {
                ipadkey[i] ^= 0x36;
                opadkey[i] ^= 0x5c;
            }
        }

        public byte[] ComputeHash(byte[] msg) {
            SHA1 sha = new SHA1CryptoServiceProvider();

            byte[] tmp = new byte[ipadkey.Length + msg.Length];
            for (int i = 0; i < ipadkey.Length; i++) {
                tmp[i] = ipadkey[i];
            }
            for (int i = 0; i < msg.Length; i++) {
                tmp[ipadkey.Length + i] = msg[i];
            }
            sha.ComputeHash(tmp);
            byte[] hash1 = sha.Hash;

            // Outer pass: SHA-1 over the outer pad block followed by the inner digest gives the
            // final 20-byte MAC.
            tmp = new byte[opadkey.Length + hash1.Length];
            for (int i = 0; i < opadkey.Length; i++) {
                tmp[i] = opadkey[i];
            }
            for (int i = 0; i < hash1.Length; i++) {
                tmp[opadkey.Length + i] = hash1[i];
            }
            sha = new SHA1CryptoServiceProvider();
            sha.ComputeHash(tmp);
            return sha.Hash;
        }
    }
}
