using System.ComponentModel.DataAnnotations;

namespace BriteLio.Transport.Models.Service;

/// <summary>
/// The DalroTo print client's ports: the default port it listens on and its connection.
/// The two must differ.
/// </summary>
public class DalroToConfig : ModelBase, IValidatableObject
{
    public DalroToDefConfig Def { get; set; } = new DalroToDefConfig();
    public DalroToConConfig Con { get; set; } = new DalroToConConfig();

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (Def?.Port == Con?.Port)
            yield return new ValidationResult("ERROR_DALROTO_PORT_CONFLICT", new[] { "general" });
    }
}
