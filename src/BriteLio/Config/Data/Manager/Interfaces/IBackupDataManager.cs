using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>
/// Gathers the stored configuration of every area into one backup and restores it.
/// </summary>
public interface IBackupDataManager
{
    ConfigurationBackup GetData();
    /// <summary>
    /// Stores and applies every area the backup holds. A blank password hash or ezeep refresh
    /// token keeps the current one; a plain password is never restored.
    /// </summary>
    void SaveData(ConfigurationBackup backup);
}
