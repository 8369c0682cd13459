/*
 * Declares the syslog backend interface, which has no members at all.
 */
namespace BriteLio.Config.Data.Backend.Logs;

public interface IExternSyslogBackend
{
}
