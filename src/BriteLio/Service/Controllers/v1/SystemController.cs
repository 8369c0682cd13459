/*
 * HTTP endpoints for system maintenance: they export and import configuration backups as JSON,
 * queue factory reset and reboot, read and replace the system config, and install firmware from a
 * URL, an upload or a local path. Long-running work is passed to the task manager, and the caller
 * gets a TaskReference back at once. Both firmware download paths stream into the single path
 * Settings.FirmwareUpdateBinaryPath through PerformFirmwareUpdate, and
 * ValidateFirmwareUpdateLength checks sizes before and during the copy. Failures are reported
 * through ModelState entries and ValidationException carrying translation keys.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using BriteLio.Common.Logging;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Backend.FindPrinter;
using BriteLio.Config.Data.Backend.Maintenance;
using BriteLio.Config.Data.Commands.System;
using BriteLio.Config.Data.Manager.AutoAddPrinter;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Service.Services;
using BriteLio.Transport.Models.Maintenance;
using BriteLio.Transport.Models.Tasks;
using BriteLio.Transport.Translation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace BriteLio.Service.Controllers.v1
{
	public partial class SystemController : BaseApiController
	{
		#region Member

		/// <summary>
		/// 50 * 1024 * 1024 = 52,428,800 bytes; it serves both as the request body limit for
		/// uploads and as the cap in the length checks.
		/// </summary>
		private const int MAX_UPDATE_IMAGE_SIZE = 50 * 1024 * 1024; // 50mb

		private readonly ISystemDataManager _systemDataManager;
		private readonly ITaskManager _taskManager;
		private readonly IBackupDataManager _backupDataManager;
		private readonly IFindExternalPrinter _findExternalPrinter;

		private readonly IMaintenanceDataManager _maintenanceDataManager;

		private readonly IAutoAddService _autoAddService;
		private readonly IEzeepManager _ezeepManager;
		private readonly IFirmwareVersionsInfo _firmwareVersionsInfo;
		private readonly FirmwareVersionsCacheService _firmwareVersionsCacheService;

		#endregion Member

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public SystemController(
			IHost host,
			ISettings settings,
			ISystemDataManager systemDataManager,
			ITaskManager taskManager,
			IMaintenanceDataManager maintenanceDataManager,
			IBackupDataManager backupDataManager,
			IFindExternalPrinter findExternalPrinter,
			ILogService logService,
			IAutoAddService autoAddService,
			IEzeepManager ezeepManager,
			IFirmwareVersionsInfo firmwareVersionsInfo,
			FirmwareVersionsCacheService firmwareVersionsCacheService
			) : base(host, settings, logService)
		{
			// Only these six dependencies are rejected when null; the others are stored exactly as
			// passed in.
			if (systemDataManager == null) { throw new ArgumentNullException(nameof(systemDataManager)); }
			if (taskManager == null) { throw new ArgumentNullException(nameof(taskManager)); }
			if (maintenanceDataManager == null) { throw new ArgumentNullException(nameof(maintenanceDataManager)); }
			if (backupDataManager == null) { throw new ArgumentNullException(nameof(backupDataManager)); }
			if (firmwareVersionsInfo == null) { throw new ArgumentNullException(nameof(firmwareVersionsInfo)); }
			if (firmwareVersionsCacheService == null) { throw new ArgumentNullException(nameof(firmwareVersionsCacheService)); }

			_maintenanceDataManager = maintenanceDataManager;
			_backupDataManager = backupDataManager;
			_findExternalPrinter = findExternalPrinter;
			_systemDataManager = systemDataManager;
			_taskManager = taskManager;
			_autoAddService = autoAddService;
			_ezeepManager = ezeepManager;
			_firmwareVersionsInfo = firmwareVersionsInfo;
			_firmwareVersionsCacheService = firmwareVersionsCacheService;
		}

		#endregion Constructors

		/// <summary>
		/// This will create a backup file that can be downloaded
		/// </summary>
		[HttpGet, ValidateModel]
		public async Task<IActionResult> Export(string exportWithSecrets = null)
		{
			// Only the exact lowercase string "true" enables secrets, because Equals here is
			// ordinal and case-sensitive, so "True" or "1" export without them.
			var exportSecrets = !string.IsNullOrEmpty(exportWithSecrets) && exportWithSecrets.Equals("true");

			// The writer is never disposed, because disposing it would close the MemoryStream;
			// FileStreamResult disposes the stream after sending it.
			var memory = new MemoryStream();
			var writer = new StreamWriter(memory);

			var backup = _backupDataManager.GetData();

			// Always remove password to not export the 'old' unencrypted variant
			// hashed password will only be removed when not exporting secrets
			backup.Security.Password = "";

			if (!exportSecrets)
			{
				// if we dont want to export secrets, remove the hashed password
				backup.Security.HashedPassword = "";
				// remove the ezeep refresh token
				backup.EzeepRefreshToken = "";
			}

			// The redacted backup object is what gets serialized, so the blanked fields appear as
			// empty strings in the file.
			var json = JsonConvert.SerializeObject(backup);

			await writer.WriteLineAsync(json);
			await writer.FlushAsync();
			// Rewinds after flushing so the response is read from the start; without this the
			// download would be empty.
			memory.Position = 0;

			// The file name uses the UTC date in invariant culture, so it does not depend on the
			// server's locale.
			return new FileStreamResult(memory, new Microsoft.Net.Http.Headers.MediaTypeHeaderValue("application/json"))
			{
				FileDownloadName = "Backup-" + DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".json"
			};
		}

		/// <summary>
		/// this will execute the Factory Reset
		/// </summary>
		/// <returns></returns>
		[HttpPost]
		public TaskReference FactoryReset()
		{
			// Disconnecting ezeep is best effort; a failure is only logged, and the reset is
			// queued anyway.
			try
			{
				_ezeepManager?.DeleteConnector();
			}
			catch (Exception e)
			{
				Log.Error($"failed to disconnect from ezeep\n{e.Message}\n{e.StackTrace}");
			}
			return _taskManager.Enqueue(new FactoryResetCommand(Host, _maintenanceDataManager));
		}

		[HttpPost]
		public TaskReference ImportBackup([FromBody] ConfigurationBackup backup)
		{
			// Model binding has already parsed the body, so the backup is queued as-is, without
			// the old-format conversion or the TryValidateModel step that Import applies.
			return _taskManager.Enqueue(BackupImportCommand.Prepare(_backupDataManager, _autoAddService, _findExternalPrinter, backup, (ILogService)Log));
		}

		[HttpPost]
		public async Task<IActionResult> Import()
		{
			await Task.CompletedTask; // just to make async happy
			// Single throws unless exactly one file was uploaded.
			var file = Request.Form.Files.Single();

			// Detects a byte-order mark with a 1024-byte buffer; leaveOpen is false, so disposing
			// the reader also closes the upload stream.
			using var reader = new StreamReader(file.OpenReadStream(), Encoding.UTF8, true, 1024, false);
			var importString = reader.ReadToEnd();

			// Text that is not valid JSON throws ValidationException here, before the old-format
			// check runs.
			var backup = Deserialize(importString, Log);

			var valid = true;

			// If the old format is detected, the converted text replaces the first parse result; a
			// failed conversion marks the import invalid instead of throwing.
			if (IsOldSNMPBackupFormat(importString))
			{
				// try old backup format
				try
				{
					var updatedFormat = ModernizeOldSNMPBackupFormat(importString);
					backup = Deserialize(updatedFormat, Log);
				}
				catch (Exception)
				{
					// maybe not in old format
					valid = false;
				}
			}

			// Data-annotation validation runs only if parsing or conversion has not already
			// failed.
			if (valid && !TryValidateModel(backup))
			{
				valid = false;
			}

			if (!valid)
			{
				ModelState.AddModelError("general", "ERROR_BACKUP_DATA_INVALID");
				return BadRequest(ModelState);
			}

			return Ok(_taskManager.Enqueue(BackupImportCommand.Prepare(_backupDataManager, _autoAddService, _findExternalPrinter, backup, (ILogService)Log)));
		}

		/// <summary>
		/// this will trigger the reboot
		/// </summary>
		/// <returns></returns>
		[HttpPost, ValidateModel]
		public TaskReference Reboot()
		{
			// The ezeep offline signal is sent before the reboot is queued; its failure does not
			// stop the reboot.
			TryEzeepOffline();
			return _taskManager.Enqueue(new RebootCommand(Host, _maintenanceDataManager));
		}

		private void TryEzeepOffline()
		{
			try
			{
				_ezeepManager.Offline();
			}
			catch (Exception)
			{
				Log.Error($"could not send ezeep offline signal.");
			}
		}
		#region System Config

		/// <summary>
		/// AllowAnonymous lets callers read the config without authenticating.
		/// </summary>
		[HttpGet, AllowAnonymous, AllowAnyVersion]
		public SystemConfig GetConfig()
		{
			return _systemDataManager?.GetData();
		}

		[HttpPost, ValidateModel]
		public void SetConfig([FromBody] SystemConfig data)
		{
			// Replaces the whole Data object inside the manager's Action callback, not individual
			// fields.
			_systemDataManager?.Action(action => action.Data = data);
		}

		#endregion System Config

		#region Firmware

		[HttpPost, ValidateModel]
		public async Task<TaskReference> DownloadFirmwareImage([FromBody] SystemConfig data)
		{
			// Declared outside the try so the finally block can dispose whichever of them was
			// created.
			WebResponse response = default;
			Stream stream = default;
			// Evaluates to "data.DownloadUrl", the ModelState key for every error in this method.
			var validationKey = $"{nameof(data)}.{nameof(data.DownloadUrl)}";

			try
			{
				var req = WebRequest.Create(data.DownloadUrl);

				var environmentProxy = Host.GetEnvironmentHttpProxy();
				// The proxy is applied only to HTTP requests; an unusable proxy string is logged
				// and the download goes ahead without a proxy.
				if (!string.IsNullOrWhiteSpace(environmentProxy) && req is HttpWebRequest)
				{
					try
					{
						req.Proxy = new WebProxy(environmentProxy);
					}
					catch (Exception e)
					{
						Log.Warning($"Failed to configure proxy '{environmentProxy}': {e.Message}. Proceeding without proxy.");
					}
				}

				response = await req.GetResponseAsync();

				// An unknown length (-1) passes this check, so the per-chunk check in
				// PerformFirmwareUpdate is the only limit in that case.
				ValidateFirmwareUpdateLength(response.ContentLength, validationKey);

				stream = response.GetResponseStream();

				// Awaited inside the try so that finally runs only after the copy finishes.
				return await PerformFirmwareUpdate(stream, validationKey);
			}
			catch (WebException e)
			{
				// The client gets the translated key attached to DownloadUrl, and the raw
				// exception message is added to ModelState.
				var validationResult = new ValidationResult(TranslationKey.ERROR_FIRMWARE_DOWNLOAD_FAILED.ToString(), new[] { nameof(data.DownloadUrl) });
				ModelState.AddModelError(validationKey, e.Message);

				throw new ValidationException(validationResult, null, null);
			}
			finally
			{
				// ensure everything is closed
				using (response)
				using (stream)
				{
					// The using blocks accept null, so this is safe when the request failed before
					// the response or stream was set.
					stream?.Close();
					response?.Close();
				}
			}
		}

		[HttpPost]
		[RequestSizeLimit(MAX_UPDATE_IMAGE_SIZE)]
		public async Task<TaskReference> UploadFirmwareImage()
		{
			const string key = "general";

			try
			{
				var file = Request.Form.Files.Single();

				// A missing part header gives -1, which passes here and leaves enforcement to the
				// streaming check.
				ValidateFirmwareUpdateLength(file.Headers.ContentLength ?? -1, key);

				return await PerformFirmwareUpdate(file.OpenReadStream(), key);
			}
			catch (Exception e)
			{
				// Kestrel raises these exceptions while reading a body that exceeds
				// RequestSizeLimit.
				if (e is Microsoft.AspNetCore.Server.Kestrel.Core.BadHttpRequestException || e is BadHttpRequestException)
				{
					// file size way too large or any other error - could be thrown when kestrel starts to read the input stream

					// try figure out if it was a too much data problem or not
					var contentLength = Request.Headers.ContentLength;

					// For example, a request Content-Length of 60,000,000 exceeds 52,428,800 and
					// becomes TOO_LARGE; a missing header compares false and stays FAILED.
					var error = "ERROR_FIRMWARE_UPDATE_FAILED"; // key
					if (contentLength > MAX_UPDATE_IMAGE_SIZE)
					{
						error = "ERROR_FIRMWARE_UPDATE_TOO_LARGE"; // key
					}

					var validationResult = new ValidationResult(error, new[] { key });
					throw new ValidationException(validationResult, null, null);
				}

				// Other exceptions, including the ValidationException from the length check,
				// propagate unchanged.
				throw;
			}
		}

		private async Task<TaskReference> PerformFirmwareUpdate(Stream stream, string key)
		{
			var filepath = Settings.FirmwareUpdateBinaryPath;

			try
			{
				using (var target = Host.FileSystem.WriteStream(filepath))
				{
					// A target that cannot be written is reported as a validation error.
					if (!target.CanWrite)
					{
						var error = "ERROR_FIRMWARE_UPDATE_CANT_WRITE";
						Log.Error(error);
						throw new ValidationException(error);
					}

					// ~supppppper dirty hard copy from one stream to the other

					var buff = new byte[4096];
					// Starting at -1 makes the loop run at least once; it ends when ReadAsync
					// returns 0.
					var len = -1;
					var total = 0;

					while (stream.CanRead && len != 0)
					{
						len = await stream.ReadAsync(buff, 0, buff.Length);
						// The total is checked after every chunk. An empty stream gives 0 on the
						// first read, which yields FAILED. A stream of 52,428,801 bytes passes
						// until the chunk that pushes the total over the cap, which then throws.
						total += len;

						ValidateFirmwareUpdateLength(total, key);

						// The final zero-length write at end of stream does nothing.
						await target.WriteAsync(buff, 0, len);
					}
					await target.FlushAsync();
					target.Close();
				}
			}
			catch (Exception)
			{
				// cleanup half written file
				Host.FileSystem.DeleteIfExists(Settings.FirmwareUpdateBinaryPath);
				// The partial file is deleted before the original exception is rethrown.
				throw;
			}

			// enqueue firmware update command
			return _taskManager.Enqueue(new FirmwareUpdateCommand(_maintenanceDataManager, filepath, Host, Settings));
		}

		[HttpPost]
		public TaskReference PerformUpdateLocal([FromBody]string filePath)
		{
			// The caller's path is queued directly, with no copy to the firmware path and no
			// length check.
			return _taskManager.Enqueue(new FirmwareUpdateCommand(_maintenanceDataManager, filePath, Host, Settings));
		}

		/// <summary>
		/// Returns the newest applicable firmware version info from cache, triggering an immediate refresh if needed
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		public FirmwareVersionEntry GetAvailableFirmwareUpdateCached()
		{
			// The cache service's refresh method is passed in as a callback for the reader to use.
			return _firmwareVersionsInfo.ReadCachedApplicableFirmwareVersionsInfo(_firmwareVersionsCacheService.TriggerImmediateRefresh);
		}

		/// <summary>
		/// Returns the newest firmware version info from the server
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		public async Task<FirmwareVersionEntry> GetAvailableFirmwareUpdateFresh()
		{
			// The client is disposed once the refresh completes.
			using (var httpClient = _firmwareVersionsInfo.CreateHttpClientWithProxy())
			{
				await _firmwareVersionsInfo.RefreshCacheAsync(httpClient);
			}

			// No refresh callback is passed, because the cache was just refreshed.
			return _firmwareVersionsInfo.ReadCachedApplicableFirmwareVersionsInfo(null);
		}

		/// <summary>
		/// A length of 0 gives FAILED and anything above 52,428,800 gives TOO_LARGE. Negative
		/// values (unknown length) pass.
		/// </summary>
		private void ValidateFirmwareUpdateLength(long length, string key)
		{
			string error = null;
			if (length == 0) { error = "ERROR_FIRMWARE_UPDATE_FAILED"; // key
			}
			else if (length > MAX_UPDATE_IMAGE_SIZE) { error = "ERROR_FIRMWARE_UPDATE_TOO_LARGE"; // key
			}

			if (error != null)
			{
				ModelState.AddModelError(key, error);
				throw new ValidationException(error);
			}
		}

		#endregion Firmware

		/// <summary>
		/// Any parse exception is logged with a fixed key and rethrown as ValidationException with
		/// the ERROR_BACKUP_DATA_INVALID key.
		/// </summary>
		private static ConfigurationBackup Deserialize(string input, ILogHandler log)
		{
			try
			{
				return JsonConvert.DeserializeObject<ConfigurationBackup>(input);
			}
			catch (Exception e)
			{
				log.Error(new { Key = "Import_DeserializationFailed", e.Message });
				throw new ValidationException(TranslationKey.ERROR_BACKUP_DATA_INVALID.ToString(), e);
			}
		}
	}
}
