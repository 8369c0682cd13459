namespace BriteLio.Transport.Models;

/// <summary>
/// Base of the API models; their string properties get a default length limit unless they
/// declare their own.
/// </summary>
public abstract class ModelBase
{
}
