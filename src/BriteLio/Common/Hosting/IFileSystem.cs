namespace BriteLio.Common.Hosting;

/// <summary>
/// The file operations the service performs on the device's file system.
/// </summary>
public interface IFileSystem
{
    bool FileExists(string path);
    string ReadAllText(string path);
    void WriteAllText(string path, string contents);
    void Chmod(string path, int mode);
    Stream WriteStream(string path);
    void DeleteIfExists(string path);
    void TruncateFile(string path);
}
