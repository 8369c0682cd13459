namespace BriteLio.Config.Data.Backend;

/// <summary>
/// Keeps a model in the stored configuration.
/// </summary>
public interface IInternalDataBackend<T>
{
    T LoadData();
    void SaveData(T data);
}

/// <summary>
/// Applies a saved model to the device.
/// </summary>
public interface IExternalDataBackend<T>
{
    void SaveData(T data);
}
