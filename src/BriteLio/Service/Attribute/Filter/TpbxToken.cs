/*
 * Wraps a request token in an identity whose name is always "Administrator", keeping the token
 * itself in Token.
 */
using System.Security.Principal;

namespace BriteLio.Service.Attribute.Filter;

public class TpbxToken : GenericIdentity
{
    public TpbxToken(string token) : base(role)
    {
        Token = token;
    }

    public string Token { get; private set; }

    private const string role = "Administrator";
}
