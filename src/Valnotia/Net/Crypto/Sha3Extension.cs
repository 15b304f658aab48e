/*
 * SHA3-512 of a string as lowercase hexadecimal, computed by the drivers' BouncyCastle hashing.
 */
using Valnotia.Net.Pay.Infrastructure.Drivers.Crypto;

namespace Valnotia.Net.Crypto;

public static class Sha3Extension
{
    public static string ToSha3(this string input) => input.ToSha3Bouncy();
}
