using BriteLio.Config.Hosting;
using Newtonsoft.Json;

namespace BriteLio.Config.Data.Backend;

/// <summary>
/// Keeps a model as one JSON file in the data folder; a missing file gives the model's defaults.
/// </summary>
public abstract class JsonInternBackend<T> : IInternalDataBackend<T> where T : class, new()
{
    private static readonly object FileLock = new object();
    private readonly string _path;

    protected JsonInternBackend(ISettings settings, string fileName)
    {
        _path = Path.Combine(settings.DataPath ?? string.Empty, fileName);
    }

    public virtual T LoadData()
    {
        lock (FileLock)
        {
            if (!File.Exists(_path))
                return new T();
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(_path)) ?? new T();
        }
    }

    public virtual void SaveData(T data)
    {
        lock (FileLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, JsonConvert.SerializeObject(data, Formatting.Indented));
        }
    }
}
