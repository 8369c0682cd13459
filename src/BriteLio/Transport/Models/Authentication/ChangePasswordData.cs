/*
 * Current and new password; validation rejects a null, empty or blank NewPassword with that key.
 */
using System.ComponentModel.DataAnnotations;

namespace BriteLio.Transport.Models.Authentication;

public class ChangePasswordData : ModelBase
{
    public string CurrentPassword { get; set; }

    [Required(ErrorMessage = "ERROR_PASSWORD_NEW_EMPTY")]
    public string NewPassword { get; set; }
}
