namespace DalroTo.BriteLio.Service.Controllers.v1
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Config;
    using Common.Certificates;
    using Common.Logging;
    using Common.Tasks;
    using Config.Data.Manager;
    using Config.Hosting;
    using Service.Extensions;
    using Service.Attribute.Filter;
    using Transport.Models.Certificate;
    using Transport.Models.EAP;
    using Transport.Models.Network;
    using Transport.Models.Service;
    using Transport.Models.Tasks;

    /// <summary>
    /// The <see cref="CertificateController"/> is used to 
    /// manage the certificates via the web ui
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CertificateController : BaseApiController
    {
        private readonly ICertificateLoader _certLoader;
        private readonly IServiceDataManager _manager;
        private readonly INetworkDataManager _networkManager;
        private readonly ITaskManager _taskManager;

        public CertificateController(
            IServiceDataManager manager,
            ICertificateLoader certLoader,
            ILogService logsvc,
            INetworkDataManager networkManager,
            IHost host,
            ISettings settings,
            ITaskManager taskManager) : base(host, settings, logsvc)
        {
            _certLoader = certLoader;
            _manager = manager;
            _networkManager = networkManager;
            _taskManager = taskManager;
        }

        /// <summary>
        /// Get the servers certificate config
        /// </summary>
        /// <returns>The certificate config</returns>
        [HttpGet, ValidateModel]
        public CertificateConfig GetConfig()
        {
            return _manager.GetData().CertificateConfig;
        }

        /// <summary>
        /// Sets the <see cref="CertificateConfig"/> and starts a <see cref="Task"/> to save it.
        /// It returns a <see cref="TaskReference"/> that can be used by the client
        /// to ask for updates on the status of the <see cref="Task"/>.
        /// </summary>
        /// <param name="data">The <see cref="CertificateConfig"/>.</param>
        /// <returns>The <see cref="TaskReference"/> to tell the <see cref="Task"/>.</returns>
        [HttpPost, ValidateModel]
        public TaskReference SetConfig(CertificateConfig data)
        {
            // Building the action as a delegate means nothing is changed until the task manager
            // runs it; the assignment comes first so ValidateModel checks the new certificate list
            // together with the rest of the service data.
            Action saveCertificatesCall = () => _manager.Action(action =>
            {
                // assign data
                action.Data.CertificateConfig = data;

                // verify; the model first, so EAP is switched off only for a save that goes on.
                // Any ValidationException here aborts the save inside the task; the client sees it
                // only by polling the task status.
                this.ValidateModel(action.Data);
                RemovedCertificateInUse(data, action);
            }, false);

            // The one minute timeout tells the client how long to poll before giving up on the
            // task.
            return new TaskReference() {
                TaskId = _taskManager.Enqueue(() => saveCertificatesCall()),
                TimeOut = TimeSpan.FromMinutes(1)
            };
        }

        /// <summary>
        /// Check if a certificate usage is given and prevents 
        /// deletion of a certificate which is in use.
        /// </summary>
        /// <param name="data">The <see cref="CertificateConfig"/> containing the certificates.</param>
        /// <param name="removeAction">The <see cref="ServiceConfig"/> to check if a certificate is in use.</param>
        private void RemovedCertificateInUse(CertificateConfig data, IDataManagerAction<ServiceConfig> removeAction)
        {
            CertificateDescription cd;

            // is in use of clientPrint?
            if (removeAction.Data.SslConfig.UseClientPrintCertificate)
            {
                // A configured thumbprint with no match in the new certificate list means the
                // certificate was removed; FirstOrDefault yields null and CheckInUse rejects the
                // whole save. String.Equals here is case-sensitive and ordinal.
                cd = data.DescCertificates.Where(p => 
                    p.Thumbprint.Equals(removeAction.Data.SslConfig.ClientPrintCertificate)).FirstOrDefault();
                CheckInUse("ClientPrintCertificate", cd);
            }

            // is in use of rootPrintCert?
            if (removeAction.Data.SslConfig.UseRootPrintCertificate)
            {
                cd = data.DescCertificates.Where(p => 
                    p.Thumbprint.Equals(removeAction.Data.SslConfig.RootPrintCertificate)).FirstOrDefault();
                CheckInUse("RootPrintCertificate", cd);
            }

            // is in use of webServerCert?
            if (removeAction.Data.SslConfig.UseWebServerCertificate)
            {
                cd = data.DescCertificates.Where(p => 
                    p.Thumbprint.Equals(removeAction.Data.SslConfig.WebServerCertificate)).FirstOrDefault();
                CheckInUse("WebServerCertificate", cd);
            }

            // get EapConfig
            var eap = _networkManager.GetData().Eap;

            // SSL checks above throw to abort the save, while EAP only gets switched off below;
            // with EAP inactive nothing more is checked.
            if (!eap.IsActive) return;

            // is any Eap enabled with one of the certs removed?
            switch (eap.SelectedType)
            {
                // MD5 and any other type are left active whatever certificates are removed.
                case EAPTypes.MD5:
                    break;
                case EAPTypes.TLS:
                case EAPTypes.TTLS:
                    // TLS and TTLS need both a root certificate without a private key and a client
                    // certificate with one; losing either disables EAP.
                    if (CheckCA(eap.RootCertThumbprint, data) || CheckClient(eap.ClientCertThumbprint, data))
                    {
                        DisableEAP();
                    }
                    break;
                case EAPTypes.PEAP:
                    // PEAP only checks the root certificate, so a removed client certificate does
                    // not affect it.
                    if (CheckCA(eap.RootCertThumbprint, data))
                    {
                        DisableEAP();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Disables EAP
        /// </summary>
        private void DisableEAP()
        {
            // This runs inside the outer service save, after every check that can refuse it.
            _networkManager.Action(action => 
            {
                action.Data.Eap.IsActive = false;
            }, false);
        }

        /// <summary>
        /// Checks if the root cert is defined
        /// </summary>
        /// <param name="thumbprint">The thumbprint of the root certificate</param>
        /// <param name="data">The certificate config containing the certificates</param>
        /// <returns>Wether the root cert is undefined or not</returns>
        private bool CheckCA(string thumbprint, CertificateConfig data)
        { 
            return CheckCert(thumbprint, false, data);
        }

        /// <summary>
        /// Checks if the client cert is defined
        /// </summary>
        /// <param name="thumbprint">The thumbprint of the client certificate</param>
        /// <param name="data">The certificate config containing the certificates</param>
        /// <returns>Wether the client cert is undefined or not</returns>
        private bool CheckClient(string thumbprint, CertificateConfig data)
        {
            return CheckCert(thumbprint, true, data);
        }

        /// <summary>
        /// Checks if the cert is defined
        /// </summary>
        /// <param name="hasKey">True if the certificate must contain a private key</param>
        /// <param name="thumbprint">The thumbprint of the certificate</param>
        /// <param name="data">The certificate configuration containing the certificates</param>
        /// <returns>Whether the certificate is undefined or not</returns>
        private bool CheckCert(string thumbprint, bool hasKey, CertificateConfig data)
        {
            // A match needs both the thumbprint and the expected private key state, so a
            // certificate with the right thumbprint but the wrong key state still counts as
            // undefined and returns true.
            return !data.DescCertificates
                .Where(c => c.HasPrivateKey == hasKey && c.Thumbprint.Equals(thumbprint))
                .Any();
        }

        /// <summary>
        /// Checks if a certificate is still in use
        /// </summary>
        /// <param name="name">The name of the assigned certificate</param>
        /// <param name="cd">The description of the assigned certificate</param>
        private void CheckInUse(string name, CertificateDescription cd)
        {
            // Throws only when no description matched; the description passed on is therefore
            // always null, so the thrown thumbprint is null too.
            if (cd == null) ThrowInUse(name, cd);
        }

        /// <summary>
        /// Throws a <see cref="ValidationException"/> including the name of the assigned
        /// certificate and a error key informing about the certificate being in use.
        /// </summary>
        /// <param name="name">The name of the assigned certificate</param>
        private static void ThrowInUse(string name, CertificateDescription data)
        {
            // The certificate name goes in as the member name of the ValidationResult, so the
            // client can tell which SSL setting still holds the certificate.
            throw new ValidationException(new ValidationResult("CERT_ERROR_IN_USE", new[] 
                {
                    name
                }), null, data?.Thumbprint);
        }

        /// <summary>
        /// Processes the certificate-content, represented by the current Request 
        /// of this controller and tries to add it to the locked certificates on the
        /// machine.
        /// </summary>
        /// <returns>HttpStatusCode.OK</returns>
        [HttpPost, ValidateModel]
        public async Task<HttpResponseMessage> UploadUnconfirmedCertificate()
        {
            try
            {
                Log.Write(Logs.UploadingCertificate, 
                    new { length = Request.Content?.Headers?.ContentLength });

                MultipartMemoryStreamProvider mms = await Request.ReadAsMultipartStreamProviderAsync();
                // Single throws unless the multipart body holds exactly one part; that lands in
                // the generic handler as ERROR_CERT_IMPORT_FAILED.
                byte[] byteArray = await mms.Contents.Single().ReadAsByteArrayAsync();

                Log.Write(Logs.ImportingCertificate,
                    new { length = byteArray.Length });

                LockedCert_Import(byteArray);
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            catch (TphbException ex)
            {
                // A TphbException message is a translation key, so it is passed straight to the
                // client; any other error is hidden behind a fixed key.
                Log.Write(Logs.UploadFailedKnown, ex);
                throw new ValidationException(new ValidationResult(ex.Message), null, null);
            }
            catch (Exception ex)
            {
                Log.Write(Logs.UploadFailedUnknown, ex);
                throw new ValidationException(new ValidationResult("ERROR_CERT_IMPORT_FAILED"), null, null);
            }
        }

        /// <summary>
        /// Removes all unconfirmed certificates
        /// via the <see cref="ICertificateLoader"/> <see cref="_certLoader"/>.
        /// </summary>
        /// <returns>HttpStatusCode.OK</returns>
        [HttpPost, ValidateModel]
        public async Task<HttpResponseMessage> RemoveUnconfirmedCertificate()
        {
            try
            {
                // The completion source is already set before awaiting, so the work runs
                // synchronously on the request thread and the await returns at once.
                TaskCompletionSource<HttpResponseMessage> tcs = new TaskCompletionSource<HttpResponseMessage>();
                LockedCert_RemoveAll();
                tcs.SetResult(Request.CreateResponse(HttpStatusCode.OK));
                return await tcs.Task;
            }
            catch (Exception ex)
            {
                Log.Write(Logs.RemoveFailed, ex);
                throw new ValidationException(new ValidationResult("ERROR_CERT_REMOVE_FAILED"), null, null);
            }
        }

        /// <summary>
        /// Unlocks the unconfirmed certificate by using the given <see cref="CertificateUnlock"/>
        /// message.
        /// </summary>
        /// <param name="data">The <see cref="CertificateUnlock"/> message to
        /// unlock the certificate.</param>
        /// <returns>HttpStatusCode.OK</returns>
        [HttpPost, ValidateModel]
        public async Task<HttpResponseMessage> UnlockUnconfirmedCertificate(CertificateUnlock data)
        {
            try
            {
                TaskCompletionSource<HttpResponseMessage> tcs = new TaskCompletionSource<HttpResponseMessage>();
                LockedCert_Unlock(data.Password);
                tcs.SetResult(Request.CreateResponse(HttpStatusCode.OK));
                return await tcs.Task;
            }
            catch (TphbException ex)
            {
                Log.Write(Logs.UnlockFailedKnown, ex);
                throw new ValidationException(new ValidationResult(ex.Message), null, null);
            }
            catch (Exception ex)
            {
                Log.Write(Logs.UnlockFailedUnknown, ex);
                throw new ValidationException(new ValidationResult("ERROR_CERT_UNLOCK_FAILED"), null, null);
            }
        }

        /// <summary>
        /// Import a certificate file to the locked store
        /// </summary>
        /// <param name="bytes">The contents of the pkcs#12 file.</param>
        protected void LockedCert_Import(byte[] bytes)
        {
            // A successful import deletes the ids the loader returns, so only files that could not
            // be imported yet, such as password-protected ones, stay unconfirmed.
            var importResult = _certLoader.Import(bytes);

            if (importResult.IsSuccess)
            {
                // remove selected certificate(s)
                _certLoader.Delete(importResult.Ids);
            }

            // The duplicate check comes after the success branch, so ids from a successful import
            // are deleted before the duplicate error is thrown.
            if (importResult.IsDuplicate)
            {
                throw new TphbException(Transport.Translation.TranslationKey.ERROR_CERT_IMPORT_DUPLICATE);
            }
        }

        /// <summary>
        /// Unlock a certificate file with a password
        /// </summary>
        /// <param name="code">The password for the certificate</param>
        protected void LockedCert_Unlock(string code)
        {
            // Only the first unconfirmed file is unlocked; First throws when none is pending,
            // which the caller reports as ERROR_CERT_UNLOCK_FAILED.
            var id = _certLoader.ListUnconfirmed().First();

            var unlockResult = _certLoader.Import(id, code);
            // Duplicate is checked before success so a duplicate is reported as such and not as a
            // wrong password; in both cases the pending file is kept, allowing another try.
            if (unlockResult.IsDuplicate)
            {
                throw new TphbException(Transport.Translation.TranslationKey.ERROR_CERT_IMPORT_DUPLICATE);
            }
            if (!unlockResult.IsSuccess)
            {
                throw new TphbException(Transport.Translation.TranslationKey.ERROR_CERT_UNLOCK);
            }

            // remove selected certificate(s)
            _certLoader.Delete(unlockResult.Ids);
        }

        /// <summary>
        /// Removes all locked certificates
        /// </summary>
        protected void LockedCert_RemoveAll()
        {
            // Deletes every pending unconfirmed file at once; with none pending, an empty list is
            // passed on.
            var allIds = _certLoader.ListUnconfirmed();
            _certLoader.Delete(allIds);
        }

        /// <summary>
        /// The <see cref="CertificateController"/> logs
        /// </summary>
        private enum Logs
        {
            UploadFailed,
            RemoveFailed,
            UnlockFailedUnknown,
            ImportingCertificate,
            UploadingCertificate,
            UnlockFailedKnown,
            UploadFailedKnown,
            UploadFailedUnknown
        }
    }
}
