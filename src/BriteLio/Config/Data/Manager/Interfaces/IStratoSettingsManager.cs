/*
 * Declares no members, so StratoSettingsManager implements it with an empty body.
 */
namespace BriteLio.Config.Data.Manager.Interfaces;

public interface IStratoSettingsManager
{
}
