namespace BriteLio.Transport.Models.Tasks;

public class TaskResult
{
    public Guid TaskId { get; set; }
    public bool HasCompleted { get; set; }
    public bool HasFailed { get; set; }
    public IEnumerable<string> Errors { get; set; }
}
