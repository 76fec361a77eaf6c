/*
 * Static helpers for hashing strings and for making short random pass codes. GetHashString turns a
 * string's UTF-8 bytes into a SHA-512 digest written as 128 uppercase hex characters, two per
 * byte. GetRandomPassCode draws from the system's cryptographic random number generator.
 */
using System.Security.Cryptography;
using System.Text;
namespace Fensatix.Core;

public class Security
{
    private static byte[] GetHash(string str)
    {
        using HashAlgorithm algorithm = SHA512.Create();
        var bytes = Encoding.UTF8.GetBytes(str);
        return algorithm.ComputeHash(bytes);
    }

    public static string GetHashString(string str)
    {
        StringBuilder sb = new();

        foreach (var b in GetHash(str))
            _ = sb.Append(b.ToString("X2"));

        return sb.ToString();
    }

    public static string GetRandomPassCode()
    {
        // The code is always eight characters in a fixed order: lowercase consonant, uppercase
        // consonant, symbol, digit, symbol, uppercase vowel, symbol, digit, as in "bK#4!E(7". That
        // allows 21 × 21 × 14 × 10 × 14 × 5 × 14 × 10 = 605,052,000 codes.
        char[] pattern = [];
        char[] symbols = ['!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '_', '-', '=', '+'];
        char[] vowels = ['A', 'E', 'I', 'O', 'U'];
        char[] consonants = ['b', 'c', 'd', 'f', 'g', 'h', 'j', 'k', 'l', 'm', 'n', 'p', 'q', 'r', 's', 't', 'v', 'w', 'x', 'y', 'z'];
        char[] Consonants = ['B', 'C', 'D', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'V', 'W', 'X', 'Y', 'Z'];
        char[] numbers = ['1', '2', '3', '4', '5', '6', '7', '8', '9', '0'];
        int selected;
        // GetInt32(n) returns a value from 0 to n - 1, so each draw is a valid index into its set.
        selected = RandomNumberGenerator.GetInt32(consonants.Length); pattern = [.. pattern, consonants[selected]];
        selected = RandomNumberGenerator.GetInt32(Consonants.Length); pattern = [.. pattern, Consonants[selected]];
        selected = RandomNumberGenerator.GetInt32(symbols.Length); pattern = [.. pattern, symbols[selected]];
        selected = RandomNumberGenerator.GetInt32(numbers.Length); pattern = [.. pattern, numbers[selected]];
        selected = RandomNumberGenerator.GetInt32(symbols.Length); pattern = [.. pattern, symbols[selected]];
        selected = RandomNumberGenerator.GetInt32(vowels.Length); pattern = [.. pattern, vowels[selected]];
        selected = RandomNumberGenerator.GetInt32(symbols.Length); pattern = [.. pattern, symbols[selected]];
        selected = RandomNumberGenerator.GetInt32(numbers.Length); pattern = [.. pattern, numbers[selected]];
        return string.Join("", pattern);
    }
}
