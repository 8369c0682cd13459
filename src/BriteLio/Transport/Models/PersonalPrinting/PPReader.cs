namespace BriteLio.Transport.Models.PersonalPrinting;

/// <summary>
/// A card reader: one found on the device or one in the stored mapping.
/// </summary>
public class PPReader : ModelBase
{
    /// <summary>The reader's name as the device's PC/SC layer reports it.</summary>
    public string Name { get; set; }
}
