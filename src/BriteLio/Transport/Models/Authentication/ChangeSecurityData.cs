/*
 * Carries one flag, IsHidden, the setting SecurityConfig also stores.
 */
namespace BriteLio.Transport.Models.Authentication;

public class ChangeSecurityData : ModelBase
{
    public bool IsHidden { get; set; }
}
