using BriteLio.Common.Logging;
using BriteLio.Transport.Models.Tasks;

namespace BriteLio.Common.Tasks;

public interface ITaskManager
{
    TaskReference Enqueue(CommandBase command);
    IEnumerable<TaskReference> Enqueue(params CommandBase[] commands);
    Guid Enqueue(Action action);
    TaskReference Enqueue(Func<Task> action, TimeSpan timeout, CancellationTokenSource cancellationTokenSource);
    IEnumerable<Guid> GetTasks();
    /// <summary>
    /// True when the task has finished (its result is then released), false while it runs.
    /// A failed task rethrows its exception.
    /// </summary>
    Task<bool> WaitFor(TaskReference task, ILogHandler log);
}
