using BriteLio.Common.Logging;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Backend.FindPrinter;
using BriteLio.Config.Data.Manager.AutoAddPrinter;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Commands.System;

/// <summary>
/// Restores every area a backup holds, then starts or stops automatic adding to match the
/// restored discovery settings.
/// </summary>
public class BackupImportCommand : CommandBase
{
    private readonly IBackupDataManager _backupManager;
    private readonly IAutoAddService _autoAddService;
    private readonly IFindExternalPrinter _findExternalPrinter;
    private readonly ConfigurationBackup _backup;
    private readonly ILogHandler _log;

    private BackupImportCommand(IBackupDataManager backupManager, IAutoAddService autoAddService,
        IFindExternalPrinter findExternalPrinter, ConfigurationBackup backup, ILogService logService)
    {
        _backupManager = backupManager;
        _autoAddService = autoAddService;
        _findExternalPrinter = findExternalPrinter;
        _backup = backup;
        _log = logService?.GetHandler(this) ?? new NoLogService();
    }

    public static BackupImportCommand Prepare(IBackupDataManager backupManager, IAutoAddService autoAddService,
        IFindExternalPrinter findExternalPrinter, ConfigurationBackup backup, ILogService logService)
    {
        if (backup == null)
            throw new CommandException("ERROR_BACKUP_DATA_INVALID");
        return new BackupImportCommand(backupManager, autoAddService, findExternalPrinter, backup, logService);
    }

    public override Task Execute()
    {
        var discovery = _backup.FindPrinter;
        if (discovery != null)
        {
            // The backup's discovered printers may be gone: keep what the discovery sees now,
            // with the Hide flags the backup holds for the same addresses.
            var hidden = discovery.Printers?.Where(p => p.Hide).Select(p => p.IP).ToHashSet() ?? new HashSet<string>();
            discovery.Printers = _findExternalPrinter.LoadData().Printers.Select(p => { p.Hide = hidden.Contains(p.IP); return p; }).ToList();
        }

        _log.Information("Restoring configuration backup");
        _backupManager.SaveData(_backup);

        if (discovery != null)
        {
            // Stop first so a running service picks up the restored settings when started again.
            _autoAddService.Stop();
            _autoAddService.StartIfActive();
        }
        return Task.CompletedTask;
    }
}
