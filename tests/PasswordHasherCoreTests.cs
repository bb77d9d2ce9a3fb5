/*
 * Tests PasswordHasherCore's stored-hash format "count.salt.hash", with the salt and hash in
 * Base64. The tests cover hashing with the default or a chosen count, salt generation, and
 * verification returning (hashMatched, needUpgrade). They also cover how SplitAndVerifyParts and
 * ExtractSalt reject malformed input.
 */
using System;
using Xunit;

namespace PasswordHash.Tests;

public class PasswordHasherCoreTests
{
    [Fact]
    public void DefaultHashUsesTenThousandIterationsAndNewSalt()
    {
        string stored = PasswordHasherCore.HashPbkdf2Sha256("secret");
        string[] parts = stored.Split('.');
        Assert.Equal("10000", parts[0]);
        Assert.Equal(16, Convert.FromBase64String(parts[1]).Length);
        Assert.Equal(32, Convert.FromBase64String(parts[2]).Length);
        // A second hash of the same password gets a different salt, so each call draws a fresh
        // random salt.
        Assert.NotEqual(parts[1], PasswordHasherCore.HashPbkdf2Sha256("secret").Split('.')[1]);
        Assert.Equal((true, false), PasswordHasherCore.VerifyHashPbkdf2Sha256("secret", stored));
    }

    [Fact]
    public void ChosenIterationCountIsStoredAndVerifies()
    {
        string stored = PasswordHasherCore.HasPbkdf2Sha256("secret", 20000);
        Assert.StartsWith("20000.", stored);
        Assert.True(PasswordHasherCore.VerifyHashPbkdf2Sha256("secret", stored).hashMatched);
    }

    [Fact]
    public void GivenSaltAndCountMatchPublishedVector()
    {
        // RFC 7914 section 11: PBKDF2-HMAC-SHA256, P "passwd", S "salt", c 1, first 32 bytes.
        byte[] salt = "salt"u8.ToArray();
        string hash = Convert.ToBase64String(Convert.FromHexString("55ac046e56e3089fec1691c22544b605f94185216dde0465e68b9d57c20dacbc"));
        // Expected string is count 1, Base64 of the "salt" bytes, then the Base64 of the vector's
        // 32 bytes.
        Assert.Equal($"1.c2FsdA==.{hash}", PasswordHasherCore.HashPbkdf2Sha256("passwd", salt, 1));
    }

    [Fact]
    public void NewSaltHasRequestedLengthAndDiffers()
    {
        byte[] salt = PasswordHasherCore.GetNewSalt(24);
        Assert.Equal(24, salt.Length);
        Assert.NotEqual(salt, PasswordHasherCore.GetNewSalt(24));
    }

    [Fact]
    public void VerifyRejectsWrongPasswordAndFlagsLowCounts()
    {
        string low = PasswordHasherCore.HasPbkdf2Sha256("secret", 9999);
        // A count of 9999, one below the default, sets needUpgrade even when the password is
        // wrong, so the flag comes from the count alone.
        Assert.Equal((false, true), PasswordHasherCore.VerifyHashPbkdf2Sha256("wrong", low));
        string current = PasswordHasherCore.HashPbkdf2Sha256("secret");
        Assert.Equal((false, false), PasswordHasherCore.VerifyHashPbkdf2Sha256("wrong", current));
    }

    [Theory]
    [InlineData("10000.c2FsdA==")]
    [InlineData("ten.c2FsdA==.aGFzaA==")]
    [InlineData("999.c2FsdA==.aGFzaA==")]
    public void MalformedStoredHashThrows(string stored)
    {
        // The three cases cover a missing hash part, a non-numeric count and a count of 999.
        Assert.Throws<ArgumentException>(() => PasswordHasherCore.SplitAndVerifyParts(stored));
    }

    [Fact]
    public void MinimumCountPassesAndBadSaltThrows()
    {
        // A count of 1000 passes while 999 throws above, so 1000 is the lowest count accepted.
        Assert.Equal(3, PasswordHasherCore.SplitAndVerifyParts("1000.c2FsdA==.aGFzaA==").Length);
        // Bad Base64 surfaces as FormatException, not ArgumentException.
        Assert.Throws<FormatException>(() => PasswordHasherCore.ExtractSalt("not base64!"));
    }
}
