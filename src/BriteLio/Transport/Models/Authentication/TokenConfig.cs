/*
 * Holds one token string and can create a random one.
 */
using System.Security.Cryptography;

namespace BriteLio.Transport.Models.Authentication;

public class TokenConfig : ModelBase
{
    public string Token { get; set; }

    /// <summary>A new random token.</summary>
    public static TokenConfig CreateInstance()
    {
        // Thirty-two cryptographically random bytes give 64 uppercase hex characters.
        return new TokenConfig { Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)) };
    }
}
