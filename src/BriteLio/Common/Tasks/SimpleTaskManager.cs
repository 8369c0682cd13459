using System.Collections.Concurrent;
using BriteLio.Common.Logging;
using BriteLio.Transport.Models.Tasks;

namespace BriteLio.Common.Tasks;

/// <summary>
/// Runs queued work one item after another in the background and keeps each outcome until
/// WaitFor has handed it out.
/// </summary>
public class SimpleTaskManager : ITaskManager
{
    private static readonly TimeSpan DefaultWait = TimeSpan.FromSeconds(2);
    private readonly ConcurrentDictionary<Guid, Task> _tasks = new ConcurrentDictionary<Guid, Task>();
    private readonly object _queueLock = new object();
    private Task _last = Task.CompletedTask;

    public TaskReference Enqueue(CommandBase command)
    {
        return new TaskReference { TaskId = Add(command.Execute) };
    }

    public IEnumerable<TaskReference> Enqueue(params CommandBase[] commands)
    {
        return commands.Select(Enqueue).ToList();
    }

    public Guid Enqueue(Action action)
    {
        return Add(() =>
        {
            action();
            return Task.CompletedTask;
        });
    }

    public TaskReference Enqueue(Func<Task> action, TimeSpan timeout, CancellationTokenSource cancellationTokenSource)
    {
        return new TaskReference
        {
            TaskId = Add(async () =>
            {
                cancellationTokenSource?.CancelAfter(timeout);
                await action().WaitAsync(timeout);
            }),
            TimeOut = timeout,
        };
    }

    public IEnumerable<Guid> GetTasks()
    {
        return _tasks.Where(t => !t.Value.IsCompleted).Select(t => t.Key).ToList();
    }

    public async Task<bool> WaitFor(TaskReference task, ILogHandler log)
    {
        if (task == null || !_tasks.TryGetValue(task.TaskId, out var running))
            return true;
        var wait = task.TimeOut > TimeSpan.Zero ? task.TimeOut : DefaultWait;
        await Task.WhenAny(running, Task.Delay(wait));
        if (!running.IsCompleted)
            return false;
        _tasks.TryRemove(task.TaskId, out _);
        if (running.IsFaulted)
        {
            log?.Error(running.Exception.InnerException);
            throw running.Exception.InnerException;
        }
        return true;
    }

    private Guid Add(Func<Task> work)
    {
        var id = Guid.NewGuid();
        lock (_queueLock)
        {
            var previous = _last;
            _last = Task.Run(async () =>
            {
                await previous.ContinueWith(_ => { });
                await work();
            });
            _tasks[id] = _last;
        }
        return id;
    }
}
