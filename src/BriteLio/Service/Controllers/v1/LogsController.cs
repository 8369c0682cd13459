/*
 * Manages the service's own log lines and logging settings. It reads and replaces the log
 * configuration, returns recent lines, and downloads all or a tail of the stored log as UTF-8
 * text. Delete clears the stored log, then truncates the configured external syslog file, its ".1"
 * rotation and any extra comma-separated names in the same directory. Failures are collected into
 * one BadRequest instead of stopping at the first.
 */
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Backend.Logs;
using BriteLio.Config.Data.Manager;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Service.Extensions;
using BriteLio.Transport.Models.Maintenance;
using System;
using System.Threading.Tasks;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace BriteLio.Service.Controllers.v1
{
    [ExcludeFromCodeCoverage]
    public class LogsController : BaseApiController
    {
        /// <summary>
        /// Upper bound for the tail parameter of Download.
        /// </summary>
        private const int MaxTailLines = 10_000;
        /// <summary>
        /// Allows only letters, digits, dot, underscore and hyphen, so a configured name cannot
        /// contain a path separator. ".." is rejected separately.
        /// </summary>
        private static readonly Regex AllowedAdditionalExternalLogFileNameRegex = new Regex("^[A-Za-z0-9._-]+$", RegexOptions.Compiled);
        private readonly IExternLogLinesBackend _logLinesDataBackend;
        private readonly ILogManager _logConfigManager;

        public LogsController(IExternLogLinesBackend logLinesDataBackend, ILogManager logConfigManager, IHost host, ISettings settings, ILogService logService) : base(host, settings, logService)
        {
            if (logLinesDataBackend == null)
            {
                throw new ArgumentNullException(nameof(logLinesDataBackend));
            }
            if (logConfigManager == null)
            {
                throw new ArgumentNullException(nameof(logConfigManager));
            }
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            _logLinesDataBackend = logLinesDataBackend;
            _logConfigManager = logConfigManager;
        }


        [HttpGet, ValidateModel]
        public async Task<LogConfig> GetLogConfig()
        {
            // The result is fetched synchronously and wrapped in an already completed task, so
            // awaiting it finishes at once.
            var tcs = new TaskCompletionSource<LogConfig>();
            var result = _logConfigManager.GetData();
            tcs.SetResult(result);

            return await tcs.Task;
        }

        [HttpPost, ValidateModel]
        public void SetLogConfig([FromBody] LogConfig data)
        {
            // Replaces the whole stored log configuration with the posted object.
            _logConfigManager.Action(action => action.Data = data, false);
        }


        [HttpGet, ValidateModel]
        public LogLines GetData()
        {
            // Loads the last 50 lines and reverses the order LoadTail returns them in.
            var logLines = _logLinesDataBackend.LoadTail(50);
           
            logLines.Lines = logLines.Lines.Reverse().ToArray();

            return logLines;
        }


        [HttpPost, ValidateModel]
        public IActionResult Delete()
        {
            var errorsOccurred = false;

            // The stored log is cleared before any external file is touched, and this happens
            // whatever the outcome of the truncations.
            _logLinesDataBackend.SaveData(new LogLines());

            if (!string.IsNullOrEmpty(Settings.ExternalSyslogFilePath))
            {
                // trunc both any existing syslog.log and syslog.log.1

                if (!TruncateIfExists(Settings.ExternalSyslogFilePath))
                {
                    errorsOccurred = true;
                }

                if (!TruncateIfExists(Settings.ExternalSyslogFilePath + ".1"))
                {
                    errorsOccurred = true;
                }

                // GetDirectoryName can give null or empty, for example for a bare root path; the
                // check below then skips the additional files.
                var externalLogDirectory = Path.GetDirectoryName(Settings.ExternalSyslogFilePath);
                if (!string.IsNullOrEmpty(externalLogDirectory) && !string.IsNullOrEmpty(Settings.ExternalSyslogAdditionalFileNames))
                {
                    // trunc possible additional files from external syslog options
                    var additionalExternalLogFiles = Settings.ExternalSyslogAdditionalFileNames.Split(',');
                    foreach (var additionalExternalLogFileNameRaw in additionalExternalLogFiles)
                    {
                        var fileName = additionalExternalLogFileNameRaw.Trim();
                        // Empty entries, such as from "a,,b" or a trailing comma, are skipped
                        // without logging.
                        if (fileName.Length <= 0)
                        {
                            continue;
                        }
                        if (!IsValidExternalAdditionalLogFileName(fileName))
                        {
                            Log.Debug($"Skipped the truncation of external log file with invalid name \"{fileName}\".");
                            continue;
                        }

                        var fullPath = Path.Combine(externalLogDirectory, fileName);
                        if (!TruncateIfExists(fullPath))
                        {
                            errorsOccurred = true;
                        }
                    }
                }
            }

            // One or more truncations failed; the client gets a 400 carrying the message key.
            if (errorsOccurred)
            {
                ModelState.AddModelError("general", "LOGS_DELETE_FAILED_DESC");
                return BadRequest(ModelState);
            }

            return NoContent();
        }

        [HttpGet, ValidateModel]
        public IActionResult Download(bool attachment = true, int tail = 0)
        {
            // Out-of-range values are clamped: -5 becomes 0, which downloads the full log, and
            // 50000 becomes 10000.
            tail = Math.Clamp(tail, 0, MaxTailLines);
            var storedOutput = tail > 0
                ? _logLinesDataBackend.LoadTail(tail).Lines.Select(AddCrLf)
                : _logLinesDataBackend.LoadData().Lines.Select(AddCrLf);

            var stream = storedOutput.Stream(Encoding.UTF8);

            // The file name uses the UTC date, for example "MibeZa-2024-01-31.log" style, so it
            // does not follow the server's time zone.
            var currentDateString = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            var outputStreamFileName = "MibeZa-" + currentDateString + ".log";
            // Setting FileDownloadName makes the response an attachment with that name; without
            // it, the same text is returned without a download name.
            if (attachment)
            {
                return new FileStreamResult(stream, "text/plain;charset=utf-8")
                {
                    FileDownloadName = outputStreamFileName
                };
            }
            return new FileStreamResult(stream, "text/plain;charset=utf-8");
        }

        private string AddCrLf(string arg)
        {
            return arg + "\r\n";
        }

        /// <summary>
        /// A missing file counts as success. Only an exception from the truncation returns false,
        /// and it is logged with the file name only.
        /// </summary>
        private bool TruncateIfExists(string filePath)
        {
            if (Host.FileSystem.FileExists(filePath))
            {
                try
                {
                    Host.FileSystem.TruncateFile(filePath);
                }
                catch
                {
                    Log.Warning($"Failed to truncate external \"{Path.GetFileName(filePath)}\" file.");
                    return false;
                }
            }
            return true;
        }

        private static bool IsValidExternalAdditionalLogFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            return AllowedAdditionalExternalLogFileNameRegex.IsMatch(fileName) &&
                   !fileName.Contains("..", StringComparison.Ordinal);
        }
    }
}
