/*
 * Provides hashing and random-string helpers and derives a pair of dice values from two players'
 * strings. GetRNG joins both strings, hashes them with SHA-1 and reads the dice from the hex
 * digits 1 to 6. HashForSecretString salts and repeatedly hashes a string with SHA-256, using a
 * salt kept in PlayerPrefs. GetRandomString and GenSalt draw their bytes from a cryptographic
 * generator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;


public class RngController : MonoBehaviour
{
    /// <summary>
    /// The setter saves PlayerPrefs immediately, so the salt persists even if the app closes right
    /// after.
    /// </summary>
    public static string GameRngSalt
    {
        get { return PlayerPrefs.GetString("gameRngSalt"); }
        set
        {
            PlayerPrefs.SetString("gameRngSalt", value);
            PlayerPrefs.Save();
        }
    }

    public static string HashForSecretString(string secretString)
    {
        string salt = GameRngSalt;
        string result = Hash256(secretString + salt);

        // One initial hash plus 64 rounds makes 65 SHA-256 passes; each round hashes the previous
        // hex result with the secret and salt appended again.
        for (int i = 0; i < 64; i++)
            result = Hash256(result + secretString + salt);

        return result;
    }

    public static string GetRandomChars(int value)
    {
        return GetRandomAlphanumericString(12);
    }

    public static string GetRandomAlphanumericString(int length)
    {
        // The set holds letters, digits and punctuation. GetRandomString drops repeated
        // characters, such as the second ';' and ':', with Distinct.
        const string alphanumericCharacters =
            "ABCDEFGHIJKLMNOPQRSTUVWXYZ" +
            "abcdefghijklmnopqrstuvwxyz" +
            "0123456789" + "!№;%:?*()_+=-&^$#@;:'/.,";
        return GetRandomString(length, alphanumericCharacters);
    }

    public static string GetRandomString(int length, IEnumerable<char> characterSet)
    {
        if (length < 0)
            throw new ArgumentException("length must not be negative", "length");
        if (length > int.MaxValue / 8) // 268,435,455
            throw new ArgumentException("length is too big", "length");
        if (characterSet == null)
            throw new ArgumentNullException("characterSet");
        var characterArray = characterSet.Distinct().ToArray();
        if (characterArray.Length == 0)
            throw new ArgumentException("characterSet must not be empty", "characterSet");

        // Uses eight random bytes per character: each group is read as a ulong and reduced modulo
        // the set size. The length cap keeps length * 8 within int range.
        var bytes = new byte[length * 8];
        var result = new char[length];
        using (var cryptoProvider = new RNGCryptoServiceProvider())
        {
            cryptoProvider.GetBytes(bytes);
        }

        for (int i = 0; i < length; i++)
        {
            ulong value = BitConverter.ToUInt64(bytes, i * 8);
            result[i] = characterArray[value % (uint) characterArray.Length];
        }

        return new string(result);
    }

    public static int[] GetRNG(string firstUserString, string secondUserString)
    {
        int[] rngResultArray = {1, 1};

        string bothStrings = firstUserString + secondUserString;

        // Keeps only the hex characters 1 to 6 of the 40-character SHA-1 string; the first becomes
        // the first die and the last the second. A filtered "3512" gives 3 and 2. At least one
        // such digit must remain, and with exactly one, both dice match.
        string hashResultString = Regex.Replace(Hash(bothStrings), "[^1-6]+", "");

        if (rngResultArray.Length > 1)
        {
            rngResultArray[0] = int.Parse(hashResultString[0].ToString());
            rngResultArray[1] = int.Parse(hashResultString[hashResultString.Length - 1].ToString());
        }

        return rngResultArray;
    }

    public static string Hash(string input)
    {
        var hash = (new SHA1Managed()).ComputeHash(Encoding.UTF8.GetBytes(input));
        // Writes two lowercase hex digits per byte, so the 20-byte SHA-1 digest gives 40
        // characters.
        return string.Join("", hash.Select(b => b.ToString("x2")).ToArray());
    }

    public static string Hash256(string input)
    {
        using (SHA256 sha256Hash = SHA256.Create())
        {
            byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                builder.Append(bytes[i].ToString("x2"));
            }

            return builder.ToString();
        }
    }

    public static string GenSalt(int length)
    {
        RNGCryptoServiceProvider cryptoServiceProvider = new RNGCryptoServiceProvider();
        byte[] data = new byte[length];
        cryptoServiceProvider.GetBytes(data);
        // Returns Base64 of length random bytes, which is longer than length: 16 bytes give 24
        // characters.
        return Convert.ToBase64String(data);
    }
}
