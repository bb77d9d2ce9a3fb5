/*
 * Hashes passwords with PBKDF2-HMAC-SHA256 into strings of the form iterations.salt.hash, with
 * salt and hash Base64-encoded, and checks passwords against such strings. The two-argument and
 * one-argument hashing methods draw a fresh random 16-byte salt and pass it to the three-argument
 * overload. Verification splits and validates the stored string, rehashes the password with the
 * stored salt and iteration count, then compares the whole rebuilt string with the stored one.
 */
using System;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Cryptography.KeyDerivation;

namespace PasswordHash;

public class PasswordHasherCore
{
    private const int SaltByteLength = 16;
    private const int HashedDataLength = 32;
    /// <summary>
    /// Stored hashes below this count still verify but report needUpgrade, e.g. 5000 iterations
    /// gives true.
    /// </summary>
    private const int DesiredIterations = 10000;

    public static string HashPbkdf2Sha256(string password)
    {
        byte[] salt = GetNewSalt(SaltByteLength);
        return HashPbkdf2Sha256(password, salt, DesiredIterations);
    }

    public static string HasPbkdf2Sha256(string password, int iterations)
    {
        byte[] salt = GetNewSalt(SaltByteLength);
        return HashPbkdf2Sha256(password, salt, iterations);
    }

    public static string HashPbkdf2Sha256(string password, byte[] salt, int iterations)
    {
        string hashedData = Convert.ToBase64String(KeyDerivation.Pbkdf2(
            password: password,
            salt: salt,
            prf: KeyDerivationPrf.HMACSHA256,
            iterationCount: iterations,
            numBytesRequested: HashedDataLength));

        string saltString = Convert.ToBase64String(salt);
        // Base64 never contains '.', so splitting on dots yields exactly three parts.
        return $"{iterations}.{saltString}.{hashedData}";
    }

    public static byte[] GetNewSalt(int saltLength)
    {
        byte[] salt = new byte[saltLength];
        using (var rngCsp = RandomNumberGenerator.Create())
        {
            rngCsp.GetBytes(salt);
        }

        return salt;
    }

    public static (bool hashMatched, bool needUpgrade) VerifyHashPbkdf2Sha256(string password, string existingHash)
    {
        // split up and verify
        string[] parts = SplitAndVerifyParts(existingHash);
        byte[] salt = ExtractSalt(parts[1]);
        // parts[0] already passed TryParse in SplitAndVerifyParts, so Parse cannot throw here.
        int iterations = int.Parse(parts[0]);

        // check if hash matched
        bool hashMatched = HashPbkdf2Sha256(password, salt, iterations) == existingHash;
        bool needUpgradeHash = iterations < DesiredIterations;

        return (hashMatched, needUpgradeHash);
    }

    public static string[] SplitAndVerifyParts(string existingHash)
    {
        string[] parts = existingHash.Split('.');
        if (parts.Length != 3)
        {
            throw new ArgumentException("Failed to split into three components. Expect <iterations>.<salt>.<hash>");
        }

        int iterations;
        if (!int.TryParse(parts[0], out iterations))
        {
            throw new ArgumentException("Iteration count did not parse to a number.");
        }

        // Counts under 1000 throw instead of returning hashMatched false.
        if (iterations < 1000)
        {
            throw new ArgumentException("Minimum iteration count is 1,000");
        }

        return parts;
    }

    public static byte[] ExtractSalt(string hashPortion)
    {
        // Throws FormatException when the salt part is not valid Base64.
        return Convert.FromBase64String(hashPortion);
    }
}
