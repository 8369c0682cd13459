namespace BriteLio.Transport.Models.Maintenance;

/// <summary>
/// Lines of the service's log, oldest first as stored.
/// </summary>
public class LogLines : ModelBase
{
    public IEnumerable<string> Lines { get; set; } = Array.Empty<string>();
}
