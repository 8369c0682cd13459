namespace BriteLio.Common.Tasks;

/// <summary>
/// A unit of work queued on the task manager. A failed command throws; a CommandException carries
/// the error keys the client gets.
/// </summary>
public abstract class CommandBase
{
    public abstract Task Execute();
}
