namespace BriteLio.Transport.Models.Tasks;

public class TaskReference
{
    public Guid TaskId { get; set; }
    public TimeSpan TimeOut { get; set; }
}
