using BriteLio.Config.Data.Backend;
using BriteLio.Config.Data.Manager.Interfaces;

namespace BriteLio.Config.Data.Manager;

/// <summary>
/// Loads a model through its intern backend, runs one change at a time on it, saves it and, where
/// an extern backend exists and applyToRuntime is set, hands the saved model to the device.
/// </summary>
public abstract class DataManagerBase<T> : IDataManager<T> where T : class
{
    private static readonly object ChangeLock = new object();
    private readonly IInternalDataBackend<T> _internBackend;
    private readonly IExternalDataBackend<T> _externBackend;

    protected DataManagerBase(IInternalDataBackend<T> internBackend, IExternalDataBackend<T> externBackend = null)
    {
        _internBackend = internBackend ?? throw new ArgumentNullException(nameof(internBackend));
        _externBackend = externBackend;
    }

    public virtual T GetData()
    {
        return _internBackend.LoadData();
    }

    public T Action(Action<IDataManagerAction<T>> action, bool applyToRuntime = true)
    {
        T result = null;
        Action(change =>
        {
            action(change);
            return true;
        }, applyToRuntime, data => result = data);
        return result;
    }

    public bool Action(Func<IDataManagerAction<T>, bool> action, bool applyToRuntime = true)
    {
        return Action(action, applyToRuntime, null);
    }

    private bool Action(Func<IDataManagerAction<T>, bool> action, bool applyToRuntime, Action<T> saved)
    {
        lock (ChangeLock)
        {
            var change = new DataManagerAction { Data = GetData() };
            if (!action(change))
                return false;
            Save(change.Data, applyToRuntime);
            saved?.Invoke(change.Data);
            return true;
        }
    }

    /// <summary>Stores the model and applies it to the device when asked.</summary>
    protected virtual void Save(T data, bool applyToRuntime)
    {
        _internBackend.SaveData(data);
        if (applyToRuntime)
            _externBackend?.SaveData(data);
    }

    private class DataManagerAction : IDataManagerAction<T>
    {
        public T Data { get; set; }
    }
}
