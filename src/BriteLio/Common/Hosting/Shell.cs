using System.Diagnostics;

namespace BriteLio.Common.Hosting;

public class Shell : IShell
{
    private readonly string _toolsPath;

    /// <param name="toolsPath">A folder searched before the PATH, where the device tools are.</param>
    public Shell(string toolsPath)
    {
        _toolsPath = toolsPath;
    }

    /// <summary>The value as one single-quoted shell word.</summary>
    public static string Quote(string value) => "'" + (value ?? "").Replace("'", "'\\''") + "'";

    public ShellResult Run(string commandLine)
    {
        var info = new ProcessStartInfo("/bin/sh")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.ArgumentList.Add("-c");
        info.ArgumentList.Add(commandLine);
        if (!string.IsNullOrWhiteSpace(_toolsPath))
            info.Environment["PATH"] = _toolsPath + ":" + Environment.GetEnvironmentVariable("PATH");
        using var process = Process.Start(info);
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return new ShellResult { ExitCode = process.ExitCode, Output = output, Error = error.Result };
    }
}
