/*
 * Identity that carries a token string. The base identity name is always the constant
 * Administrator, and Token is set only by the constructor.
 */
namespace DalroTo.BriteLio.Service.Attribute.Filter
{
    using System.Security.Principal;

    public class TpbxToken : GenericIdentity
    {
        public TpbxToken(string token) : base(role)
        {
            Token = token;
        }

        private const string role = "Administrator";
        public string Token
        {
            get;
            private set;
        }
   }
}
