/*
 * Carries the access token that PollToken returns once sign-in has completed.
 */
namespace BriteLio.Config.Data.Manager.Interfaces;

public class MupTokenResult
{
    public string AccessToken { get; set; }
}
