using BriteLio.Transport.Models.Authentication;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface ISecurityDataManager : IDataManager<SecurityConfig>
{
    /// <summary>
    /// Checks the current password when one is stored and stores the new one's hash.
    /// </summary>
    void ChangePassword(IDataManagerAction<SecurityConfig> action, ChangePasswordData data);
}
