using BriteLio.Config.Data.Backend.Certificate;

// The program names this type under the older DalroTo namespace (BackendTopic).
namespace DalroTo.BriteLio.Config.Data.Backend.Certificate;

public class InternSslConfigBackend : IInternSslConfigBackend
{
}
