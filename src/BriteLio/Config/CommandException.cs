namespace BriteLio.Config;

/// <summary>
/// A command failed; Errors holds the translation keys the client gets.
/// </summary>
public class CommandException : Exception
{
    public CommandException(params string[] errors)
        : base(string.Join(", ", errors))
    {
        Errors = errors;
    }

    public IEnumerable<string> Errors { get; }
}
