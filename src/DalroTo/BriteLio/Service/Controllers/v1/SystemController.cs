/*
 * Web API controller for system maintenance: it exports the configuration backup as a JSON
 * download, imports a backup, runs factory reset and reboot, reads and writes the system config,
 * and installs firmware from a URL or an upload. Long-running work is queued on the task manager,
 * and the caller gets back a TaskReference. Both firmware entry points stream the image into
 * Settings.FirmwareUpdateBinaryPath inside an AccessSection on one static semaphore, then hand the
 * file to PerformUpdateLocal. Export wraps the backup in BackupDataWithKeys, which fills in the
 * ezeep and security secrets only when asked to.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using DalroTo.BriteLio.Common.Extensions;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Common.Sections;
using DalroTo.BriteLio.Common.Tasks;
using DalroTo.BriteLio.Config.Data.Backend.ezeepGateway;
using DalroTo.BriteLio.Config.Data.Commands.System;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Data.Manager.Interfaces;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Service.Attribute.Filter;
using DalroTo.BriteLio.Service.Extensions;
using DalroTo.BriteLio.Transport.Models.Authentication;
using DalroTo.BriteLio.Transport.Models.Ezeep;
using DalroTo.BriteLio.Transport.Models.Maintenance;
using DalroTo.BriteLio.Transport.Models.Tasks;

namespace DalroTo.BriteLio.Service.Controllers.v1
{
    [ExcludeFromCodeCoverage]
    public class SystemController : BaseApiController
    {
        private readonly ISystemDataManager _systemDataManager;
        private readonly ITaskManager _taskManager;
        private readonly IBackupDataManager _backupDataManager;
        private readonly IMaintenanceDataManager _maintenanceDataManager;
        private readonly IAutoAddService _autoAddService;
        private readonly IEzeepManager _ezeepManager;
        private readonly IEzeepGatewayBackend _ezHubGateWayBackend;
        private readonly ISecurityDataManager _securityDataManager;
        /// <summary>
        /// Static, so all controller instances share it. Its count of one lets a single
        /// AccessSection hold it at a time.
        /// </summary>
        private static readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1);

        /// <summary>
        /// Five of the dependencies throw when null; autoAddService, ezeepManager and
        /// securityDataManager are stored as given.
        /// </summary>
        public SystemController(IHost host, ISettings settings, ISystemDataManager systemDataManager, ITaskManager taskManager, IMaintenanceDataManager maintenanceDataManager, IBackupDataManager backupDataManager, ILogService logService, IAutoAddService autoAddService, IEzeepManager ezeepManager, IEzeepGatewayBackend ezHubGateWayBackend, ISecurityDataManager securityDataManager) : base(host, settings, logService)
        {
            if (systemDataManager == null)
            {
                throw new ArgumentNullException(nameof(systemDataManager));
            }
            if (taskManager == null)
            {
                throw new ArgumentNullException(nameof(taskManager));
            }
            if (maintenanceDataManager == null)
            {
                throw new ArgumentNullException(nameof(maintenanceDataManager));
            }
            if (backupDataManager == null)
            {
                throw new ArgumentNullException(nameof(backupDataManager));
            }
            if (ezHubGateWayBackend == null)
            {
                throw new ArgumentNullException(nameof(ezHubGateWayBackend));
            }

            _maintenanceDataManager = maintenanceDataManager;
            _backupDataManager = backupDataManager;
            _systemDataManager = systemDataManager;
            _taskManager = taskManager;
            _autoAddService = autoAddService;
            _ezeepManager = ezeepManager;
            _ezHubGateWayBackend = ezHubGateWayBackend;
            _securityDataManager = securityDataManager;
        }

        [HttpGet]
        public async Task<HttpResponseMessage> Export(string exportWithSecrets = null)
        {

            // Only the exact, case-sensitive string "true" turns on secret export; "True" or "1"
            // leave the secrets blanked.
            bool exportSecrets = false;
            if (!string.IsNullOrEmpty(exportWithSecrets) && exportWithSecrets.Equals("true"))
            {
                exportSecrets = true;
            }

            // The writer is flushed but not disposed, because disposing a StreamWriter closes the
            // underlying stream, which the response content still has to read.
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            ConfigurationBackup configuration = _backupDataManager.GetData();
            var dataToExport = IncludeDataForHub2(configuration, exportSecrets);
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(dataToExport, Newtonsoft.Json.Formatting.Indented);

            await writer.WriteLineAsync(json);
            await writer.FlushAsync();

            // Rewinds to the start; otherwise StreamContent would begin reading at the end of the
            // JSON and send an empty body.
            stream.Position = 0;

            // The file name uses the UTC date in yyyy-MM-dd form, so two exports on the same day
            // get the same name.
            ContentDispositionHeaderValue contentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = $"Backup-{DateTime.UtcNow:yyyy-MM-dd}.json"
            };

            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StreamContent(stream);
            response.Content.Headers.ContentDisposition = contentDisposition;

            return response;
        }

        [HttpPost]
        public TaskReference FactoryReset()
        {
            try
            {
                // Deleting the connector is best effort: a failure is logged, and the reset is
                // still queued. The ?. skips this step when no ezeep manager was injected.
                _ezeepManager?.DeleteConnector();
            }
            catch (Exception e)
            {
                Log.Write(L.ERROR, $"failed to disconnect from ezeep\n{e.Message}\n{e.StackTrace}");
            }

            return _taskManager.Enqueue(new FactoryResetCommand(Host, _maintenanceDataManager, true, true));
        }

        [HttpPost]
        public async Task<TaskReference> Import()
        {
            MultipartMemoryStreamProvider multipartMemoryStreamProvider = await Request.ReadAsMultipartStreamProviderAsync();
            // Single() throws unless the multipart body has exactly one part.
            string content = await multipartMemoryStreamProvider.Contents.Single().ReadAsStringAsync();
            return _taskManager.Enqueue(new ImportCommand(Host, _maintenanceDataManager, content));
        }

        [HttpPost]
        public TaskReference Reboot()
        {
            // The offline signal is best effort; TryEzeepOffline swallows any failure, so the
            // reboot is queued either way.
            TryEzeepOffline();
            return _taskManager.Enqueue(new RebootCommand(Host, _maintenanceDataManager, true, true));
        }

        private void TryEzeepOffline()
        {
            try
            {
                _ezeepManager.Offline();
            }
            catch (Exception)
            {
                Log.Write(L.ERROR, "could not send ezeep offline signal.");
            }
        }

        [HttpGet]
        [AllowAnonymous, AllowAnyVersion]
        public SystemConfig GetConfig()
        {
            // Returns null when no system data manager was injected.
            return _systemDataManager?.GetData();
        }

        [HttpPost]
        [ValidateModel]
        public void SetConfig(SystemConfig data)
        {
            _systemDataManager?.Action(action => action.Data = data, false);
        }

        [HttpPost]
        [ValidateModel]
        public async Task<TaskReference> DownloadFirmwareImage(SystemConfig data)
        {
            // The download is wrapped in a lambda so that both fetching the URL and writing the
            // file run while the semaphore is held.
            Func<Task<TaskReference>> task = async () =>
            {
                // Yields "data.DownloadUrl", the ModelState key that a length error is reported
                // under.
                string validationKey = $"{nameof(data)}.{nameof(data.DownloadUrl)}";

                using (WebResponse response = await WebRequestExtension.GET(data.DownloadUrl).GetResponseAsync())
                using (Stream stream = response.GetResponseStream())
                {
                    return await PerformFirmwareUpdate(stream, validationKey);
                }
            };

            using (new AccessSection(SemaphoreSlim))
            {
                return await task();
            }
        }

        [HttpPost]
        public async Task<TaskReference> UploadFirmwareImage()
        {
            using (new AccessSection(SemaphoreSlim))
            {
                MultipartMemoryStreamProvider multipartMemoryStreamProvider = await Request.ReadAsMultipartStreamProviderAsync();
                Stream stream = await multipartMemoryStreamProvider.Contents.Single().ReadAsStreamAsync();
                return await PerformFirmwareUpdate(stream, "general");
            }
        }

        /// <summary>
        /// Deletes any earlier image, copies the stream to the firmware path in 4096-byte chunks,
        /// and checks the running total after each read. Any exception removes the partial file and
        /// is rethrown. On success the file is queued through PerformUpdateLocal.
        /// </summary>
        async Task<TaskReference> PerformFirmwareUpdate(Stream stream, string key)
        {
            string filepath = Settings.FirmwareUpdateBinaryPath;
            Host.FileSystem.DeleteIfExists(filepath);

            try
            {
                using (Stream target = Host.FileSystem.WriteStream(filepath))
                {
                    if (!target.CanWrite)
                    {
                        string errorKey = "ERROR_FIRMWARE_UPDATE_CANT_WRITE";
                        Log.Write(L.ERROR, errorKey);
                        throw new ValidationException(errorKey);
                    }

                    byte[] buff = new byte[4096];
                    // Starting at -1 makes the loop run its first read. The loop stops after a
                    // read returns 0.
                    int len = -1;
                    int total = 0;

                    // Example, a 10000-byte stream: reads return 4096, 4096, 1808 and 0, giving
                    // totals of 4096, 8192, 10000 and 10000. The last pass writes zero bytes and
                    // ends the loop. An empty stream has a total of 0 on its first read and fails
                    // validation.
                    while (stream.CanRead && len != 0)
                    {
                        len = await stream.ReadAsync(buff, 0, buff.Length);
                        total += len;

                        // The check runs before the write, so a chunk that pushes the total over
                        // the limit never reaches the file.
                        ValidateFirmwareUpdateLength(total, key);

                        await target.WriteAsync(buff, 0, len);
                    }
                    await target.FlushAsync();
                    target.Close();
                }
            }
            catch (Exception)
            {
                // This also runs for the ValidationException thrown by the length check, so a
                // rejected image leaves no file behind.
                Host.FileSystem.DeleteIfExists(Settings.FirmwareUpdateBinaryPath);
                throw;
            }

            return PerformUpdateLocal(filepath);
        }

        /// <summary>
        /// Also exposed as its own POST action, which takes the file path from the request body
        /// instead of from PerformFirmwareUpdate.
        /// </summary>
        [HttpPost]
        public TaskReference PerformUpdateLocal([FromBody] string filePath)
        {
            // Writes a marker file at a fixed path before the update command is queued.
            Host.FileSystem.WriteAllText("/tmp/updating", "britelio update file , dont touch!");
            return _taskManager.Enqueue(new FirmwareUpdateCommand(_maintenanceDataManager, filePath, Host));
        }

        /// <summary>
        /// A total of 0 gives ERROR_FIRMWARE_UPDATE_FAILED, and a total above
        /// Settings.MaxUpdateImageSize gives ERROR_FIRMWARE_UPDATE_TOO_LARGE. A total exactly equal
        /// to the maximum passes. Each error is added to ModelState and then thrown as a
        /// ValidationException.
        /// </summary>
        private void ValidateFirmwareUpdateLength(long length, string key)
        {
            string error = length == 0
                ? "ERROR_FIRMWARE_UPDATE_FAILED"
                : length > Settings.MaxUpdateImageSize
                    ? "ERROR_FIRMWARE_UPDATE_TOO_LARGE"
                    : null
                ;

            if (error == null)
            {
                return;
            }

            ModelState.AddModelError(key, error);

            throw new ValidationException(error);
        }

        /// <summary>
        /// The connector ID and the gateway flag are always exported. With exportSecrets set, the
        /// refresh token and fresh security data from the security manager are included. Without
        /// it, the token and both password fields are blanked.
        /// </summary>
        public BackupDataWithKeys IncludeDataForHub2(ConfigurationBackup data, bool exportSecrets)
        {
            BackupDataWithKeys backupDataWithKeys = new BackupDataWithKeys(data);

            EzeepConfig ezeepConfig = _ezeepManager.GetData();
            backupDataWithKeys.IsEzhubGWEnabled = _ezHubGateWayBackend.LoadData().Enabled;
            backupDataWithKeys.EzeepConnectorID = ezeepConfig?.ConnectorId ?? "";
            //make sure we export stuff only if explicitly set
            if(exportSecrets)
            {
                backupDataWithKeys.EzeepRefreshToken = ezeepConfig?.RefreshToken ?? "";
                // Replaces the copy made in the constructor; the new object's HashedPassword holds
                // the security manager's stored Password.
                backupDataWithKeys.Security = new AdvancedSecurityConfig(_securityDataManager.GetData());
            }
            else
            {
                backupDataWithKeys.EzeepRefreshToken = "";
                // The constructor already emptied Password, but HashedPassword still held the
                // backup's password value until these lines clear it.
                backupDataWithKeys.Security.Password = "";
                backupDataWithKeys.Security.HashedPassword = "";
            }

            return backupDataWithKeys;
        }

        /// <summary>
        /// data model which allows EZHub keys in backups
        /// </summary>
        public class BackupDataWithKeys : ConfigurationBackup
        {
            public string EzeepRefreshToken { get; set; } = "";
            public string EzeepConnectorID { get; set; } = "";

            /// <summary>
            /// Assigns each section straight from the source backup. Security is the exception: it
            /// is wrapped in a new AdvancedSecurityConfig, which moves the password into
            /// HashedPassword.
            /// </summary>
            public BackupDataWithKeys(ConfigurationBackup data)
            {
                Network = data.Network;
                DalroTo = data.DalroTo;
                Printer = data.Printer;
                SslConfig = data.SslConfig;
                Maintenance = data.Maintenance;
                Time = data.Time;
                Logging = data.Logging;

                Certificates = data.Certificates;
                PersonalPrinting = data.PersonalPrinting;

                SnmpAgent = data.SnmpAgent;
                SnmpManager = data.SnmpManager;
                FindPritner = data.FindPritner;

                StratoConfig = data.StratoConfig;

                Security = new AdvancedSecurityConfig(data.Security);
                PPConfig = data.PPConfig;
                HttpProxy = data.HttpProxy;
            }

            public bool IsEzhubGWEnabled { get; set; }

            /// <summary>
            /// Declares a Security of the derived type that hides the inherited member, so the
            /// assignments in this class set this property rather than the base one.
            /// </summary>
            public AdvancedSecurityConfig Security { get; set; }
        }

        public class AdvancedSecurityConfig : SecurityConfig
        {
            /// <summary>
            /// Moves config.Password into HashedPassword and empties Password, so the serialized
            /// output carries the stored value only under HashedPassword. IsHidden is copied
            /// unchanged.
            /// </summary>
            public AdvancedSecurityConfig(SecurityConfig config)
            {
                Password = "";
                HashedPassword = config.Password;
                IsHidden = config.IsHidden;
            }

            public string HashedPassword { get; set; }
        }

        /// <summary>
        /// Passed as the first argument of Log.Write in this controller; ERROR is its only member.
        /// </summary>
        public enum L
        {
            ERROR
        }
    }
}
