
namespace BriteLio.Service.Attribute.Filter;

/// <summary>
/// Marks actions that can be accessed regardless of the app version.
/// </summary>
public class AllowAnyVersionAttribute : System.Attribute
{
}
