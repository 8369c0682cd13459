/*
 * Carries a single password string as an API model.
 */
namespace BriteLio.Transport.Models.Authentication;

public class AuthenticationData : ModelBase
{
    public string Password { get; set; }
}
