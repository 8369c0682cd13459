namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>
/// The change in progress on a model: set or change Data inside an Action callback.
/// </summary>
public interface IDataManagerAction<T>
{
    T Data { get; set; }
}

/// <summary>
/// Loads a stored model and changes it one change at a time.
/// </summary>
public interface IDataManager<T>
{
    T GetData();
    /// <summary>Runs the change, saves the model and, with applyToRuntime, applies it to the device.</summary>
    T Action(Action<IDataManagerAction<T>> action, bool applyToRuntime = true);
    /// <summary>As above, but saves only when the change returns true.</summary>
    bool Action(Func<IDataManagerAction<T>, bool> action, bool applyToRuntime = true);
}
