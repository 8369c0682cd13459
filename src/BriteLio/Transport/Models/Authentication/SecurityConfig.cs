/*
 * Holds a password, its hashed form and the IsHidden flag.
 */
namespace BriteLio.Transport.Models.Authentication;

public class SecurityConfig : ModelBase
{
    public string Password { get; set; }
    public string HashedPassword { get; set; }
    public bool IsHidden { get; set; }
}
