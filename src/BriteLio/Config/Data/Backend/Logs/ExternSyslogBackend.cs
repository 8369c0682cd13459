/*
 * Implements IExternSyslogBackend; neither the class nor the interface declares members.
 */
namespace BriteLio.Config.Data.Backend.Logs;

public class ExternSyslogBackend : IExternSyslogBackend
{
}
