/*
 * Serves the security settings through DataManagerBase and changes the password inside an Action
 * that is already running. ChangePassword only edits action.Data, so the surrounding Action is
 * what saves the result.
 */
using System.ComponentModel.DataAnnotations;
using BriteLio.Common.Extensions.Security;
using BriteLio.Config.Data.Backend.Authentication;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Authentication;

namespace BriteLio.Config.Data.Manager;

public class SecurityDataManager : DataManagerBase<SecurityConfig>, ISecurityDataManager
{
    public SecurityDataManager(IInternSecurityDataBackend backend) : base(backend) { }

    public void ChangePassword(IDataManagerAction<SecurityConfig> action, ChangePasswordData data)
    {
        var stored = action.Data.HashedPassword;
        // With no stored hash, the first password is set without checking a current one. A wrong
        // current password throws a ValidationException keyed to CurrentPassword before anything
        // has changed.
        if (!string.IsNullOrWhiteSpace(stored) && !PasswordHashUtility.ValidatePassword(data?.CurrentPassword, stored))
            throw new ValidationException(new ValidationResult("ERROR_PASSWORD_CUR_INCORRECT", new[] { nameof(ChangePasswordData.CurrentPassword) }), null, null);
        action.Data.HashedPassword = PasswordHashUtility.HashPassword(data.NewPassword);
        // Clears the plain password so that only the hash remains stored.
        action.Data.Password = string.Empty;
    }
}
