/*
 * Hashes a string with SHA3-512 from BouncyCastle: the UTF-8 bytes go through one digest, and the
 * 64-byte result is returned as 128 lowercase hexadecimal characters.
 */
using System.Text;
using Org.BouncyCastle.Crypto.Digests;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Crypto
{
    public static class HashingExtension
    {
        public static string ToSha3Bouncy(this string input)
        {
            return ComputeSha3Hash(input);
        }
        // Metodo per calcolare l'hash SHA-3
        private static string ComputeSha3Hash(string input)
        {
            // A null input makes GetBytes throw ArgumentNullException.
            var bytes = Encoding.UTF8.GetBytes(input);

            var sha3Digest = new Sha3Digest(512); //Imposta la dimensione del digest a 512 bit
            sha3Digest.BlockUpdate(bytes, 0, bytes.Length);

            var hash = new byte[sha3Digest.GetDigestSize()];
            sha3Digest.DoFinal(hash, 0);

            // Converte l'hash in stringa esadecimale lowercase
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }
}
