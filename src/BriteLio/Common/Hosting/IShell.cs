namespace BriteLio.Common.Hosting;

/// <summary>
/// Runs one command line on the device under /bin/sh.
/// </summary>
public interface IShell
{
    ShellResult Run(string commandLine);
}

public class ShellResult
{
    public int ExitCode { get; set; }
    public string Output { get; set; }
    public string Error { get; set; }
    public bool Success => ExitCode == 0;
    /// <summary>The non-empty lines of the output.</summary>
    public string[] Lines => (Output ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries);
}
