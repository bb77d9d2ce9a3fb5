/*
 * With one argument, prints a new stored hash of it; otherwise verifies args[0] against stored
 * hash args[1].
 */
using System;
using PasswordHash;

if (args.Length == 1)
{
    Console.WriteLine(PasswordHasherCore.HashPbkdf2Sha256(args[0]));
}
else
{
    var (hashMatched, needUpgrade) = PasswordHasherCore.VerifyHashPbkdf2Sha256(args[0], args[1]);
    Console.WriteLine($"matched: {hashMatched}, needs upgrade: {needUpgrade}");
}
