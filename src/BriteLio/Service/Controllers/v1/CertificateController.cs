/*
 * Serves the certificate part of the service configuration and handles uploaded PFX files that
 * wait in the loader's unconfirmed list until they are unlocked or removed. A certificate list
 * save is queued on the task manager. Inside the service data manager's action, the save checks
 * that each certificate the SSL settings use is still in the list, and it switches EAP off in the
 * network data when EAP's certificates are gone. The upload, unlock and remove endpoints call the
 * protected LockedCert helpers, which work through the certificate loader and signal known
 * failures with TphbException. These three endpoints log each failure and rethrow it as a
 * ValidationException carrying a translation key.
 */
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Certificates;
using BriteLio.Common.Logging;
using BriteLio.Common.Tasks;
using BriteLio.Config;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Certificate;
using BriteLio.Transport.Models.EAP;
using BriteLio.Transport.Models.Service;
using BriteLio.Transport.Models.Tasks;
using BriteLio.Transport.Translation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace BriteLio.Service.Controllers.v1
{
    [ExcludeFromCodeCoverage]
    public class CertificateController : BaseApiController
    {
        /// <summary>
        /// Imports, lists and deletes PFX data; its import results carry the ids and the success
        /// and duplicate flags that the LockedCert helpers act on.
        /// </summary>
        private readonly ICertificateLoader _certLoader;
        private readonly IServiceDataManager _manager;
        /// <summary>
        /// Holds the network configuration; only its EAP settings are read and changed here.
        /// </summary>
        private readonly INetworkDataManager _networkManager;
        /// <summary>
        /// SetConfig answers with the id that Enqueue returns and a one-minute timeout, not with
        /// the outcome of the save.
        /// </summary>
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

        #region " Configuration "

        [HttpGet]
        [ValidateModel]
        public CertificateConfig GetConfig()
        {
            return _manager.GetData().CertificateConfig;
        }

        [HttpPost]
        [ValidateModel]
        public IActionResult SetConfig([FromBody] CertificateConfig data)
        {
            // An invalid body gets a 400 response with the model state errors, and nothing is
            // queued.
            if (ModelState.IsValid)
            {
                Action saveCertificatesCall = () =>
                {
                    // RemovedCertificateInUse gets the same action so it can read the current
                    // SslConfig from action.Data. It may throw, which ends this action after
                    // CertificateConfig has already been assigned.
                    _manager.Action(action =>
                    {
                        action.Data.CertificateConfig = data;
                        RemovedCertificateInUse(data, action);
                    },
                    applyToRuntime: false);
                };

                var task = new TaskReference
                {
                    TaskId = _taskManager.Enqueue(() => saveCertificatesCall.Invoke()),
                    TimeOut = TimeSpan.FromMinutes(1)
                };
                return Ok(task);
            }
            else
            {
                return BadRequest(ModelState);
            }
        }

        /// <summary>
        /// Refuses to remove certificates that are in use and disables EAP when its certificates are removed
        /// </summary>
        private void RemovedCertificateInUse(CertificateConfig data, IDataManagerAction<ServiceConfig> removeAction)
        {
            // Each SSL role is checked only when its Use flag is on. If the role's thumbprint has
            // no exact, case-sensitive match in the new DescCertificates list, the save stops with
            // CERT_ERROR_IN_USE naming that role. Example: WebServerCertificate set to a
            // thumbprint that is absent from data throws with the name WebServerCertificate.
            if (removeAction.Data.SslConfig.UseClientPrintCertificate)
            {
                var client = data.DescCertificates.Where(p => p.Thumbprint.Equals(removeAction.Data.SslConfig.ClientPrintCertificate)).FirstOrDefault();
                CheckInUse("ClientPrintCertificate", client);
            }
            if (removeAction.Data.SslConfig.UseRootPrintCertificate)
            {
                var rootPrint = data.DescCertificates.Where(p => p.Thumbprint.Equals(removeAction.Data.SslConfig.RootPrintCertificate)).FirstOrDefault();
                CheckInUse("RootPrintCertificate", rootPrint);
            }
            if (removeAction.Data.SslConfig.UseWebServerCertificate)
            {
                var webserver = data.DescCertificates.Where(p => p.Thumbprint.Equals(removeAction.Data.SslConfig.WebServerCertificate)).FirstOrDefault();
                CheckInUse("WebServerCertificate", webserver);
            }
            //Check for EAP
            var eap = _networkManager.GetData().Eap;
            // This step is reached only after all the enabled SSL checks pass, and an inactive EAP
            // setup is left as it is.
            if (eap.IsActive)
            {
                switch (eap.SelectedType)
                {
                    case EAPTypes.None:
                        break;
                    // TLS and PEAP need both a CA certificate (without a private key) and a client
                    // certificate (with a private key) in the new list. If either is missing, EAP
                    // is disabled; the save is not refused.
                    case EAPTypes.EAP_TLS:
                    case EAPTypes.PEAP_MSCHAPv2:
                        if (CheckCA(eap.RootCertThumbprint, data) ||
                           CheckClient(eap.ClientCertThumbprint, data))
                        {
                            DisableEAP();
                        }
                        break;
                    case EAPTypes.EAP_TTLS:
                        // Example: RootCertThumbprint matches only a certificate whose
                        // HasPrivateKey is true, so CheckCA finds no key-less match, returns true,
                        // and EAP is switched off.
                        if (CheckCA(eap.RootCertThumbprint, data))
                        {
                            DisableEAP();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void DisableEAP()
        {
            // This is the network manager's own action, separate from the service configuration
            // action that calls it. Only IsActive is cleared, so the EAP type and thumbprints stay
            // stored.
            _networkManager.Action(action => { action.Data.Eap.IsActive = false; }, applyToRuntime: false);
        }

        private bool CheckCA(string thumbprint, CertificateConfig data)
        {
            return CheckCert(thumbprint, false, data);
        }

        private bool CheckClient(string thumbprint, CertificateConfig data)
        {
            return CheckCert(thumbprint, true, data);
        }

        /// <summary>
        /// Returns true when the certificate is missing, meaning no entry has both the given
        /// HasPrivateKey value and an exactly matching thumbprint.
        /// </summary>
        private bool CheckCert(string thumbprint, bool hasKey, CertificateConfig data)
        {
            return !data.DescCertificates.Where(c => c.HasPrivateKey == hasKey && c.Thumbprint.Equals(thumbprint)).Any();
        }

        private void CheckInUse(string name, CertificateDescription cd)
        {
            // A null description means the thumbprint was not found in the new list.
            if (cd == null)
            {
                ThrowInUse(name, cd);
            }
        }

        private static void ThrowInUse(string name, CertificateDescription data)
        {
            // The role name becomes the result's member name. The value is data?.Thumbprint, which
            // is null here because CheckInUse only calls this with null.
            throw new ValidationException(new ValidationResult("CERT_ERROR_IN_USE", new[] { name }), null, data?.Thumbprint);
        }

        #endregion

        #region " Upload Unconfirmed Locked PFXs "

        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UploadUnconfirmedCertificate()
        {
            var httpRequest = Request.Form;
            HttpResponseMessage result;

            var files = httpRequest.Files;

            try
            {
                // Single throws unless exactly one file was posted; the general catch then reports
                // ERROR_CERT_IMPORT_FAILED.
                var file = files.Single();

                Log.Information(new { Point = CP.UploadingCertificate, file.Headers.ContentLength });
                Log.Information(new { Point = CP.ImportingCertificate, file.Length });

                // The whole file is buffered in memory because the loader takes a byte array.
                var stream = new MemoryStream();
                file.CopyTo(stream);

                LockedCert_Import(stream);

                result = new HttpResponseMessage(HttpStatusCode.OK);
            }
            catch (TphbException tEx)
            {
                // The TphbException message is passed on as the validation message unchanged.
                Log.Information(new { Point = CP.UploadFailedKnown, Exception = tEx });
                //All known exceptions are handled by the ValidationException filter 
                throw new ValidationException(new ValidationResult(tEx.Message), null, null);
            }
            catch (Exception e)
            {
                Log.Information(new { Point = CP.UploadFailedUnknown, Exception = e });
                throw new ValidationException(new ValidationResult("ERROR_CERT_IMPORT_FAILED"), null, null);
            }

            return result;
        }

        #endregion

        #region " Remove Unconfirmed Locked PFXs "

        [HttpPost]
        [ValidateModel]
        public async Task<HttpResponseMessage> RemoveUnconfirmedCertificate()
        {
            // The source is completed before it is awaited, so the await returns at once.
            var task = new TaskCompletionSource<HttpResponseMessage>();
            try
            {
                // Every failure is reported as ERROR_CERT_REMOVE_FAILED; this endpoint has no
                // separate path for known errors.
                LockedCert_RemoveAll();
                task.SetResult(new HttpResponseMessage(HttpStatusCode.OK));
            }
            catch (Exception e)
            {
                Log.Information(e);
                throw new ValidationException(new ValidationResult("ERROR_CERT_REMOVE_FAILED"), null, null);
            }

            return await task.Task;
        }

        #endregion

        #region " Unlock Unconfirmed Locked PFXs "

        [HttpPost]
        [ValidateModel]
        public async Task<HttpResponseMessage> UnlockUnconfirmedCertificate([FromBody] CertificateUnlock data)
        {
            var task = new TaskCompletionSource<HttpResponseMessage>();
            try
            {
                // Only the first unconfirmed entry is unlocked. With none, First throws and the
                // client gets ERROR_CERT_UNLOCK_FAILED.
                LockedCert_Unlock(data.Password);
                task.SetResult(new HttpResponseMessage(HttpStatusCode.OK));
            }
            catch (TphbException tEx)
            {
                Log.Information(new { Point = CP.UnlockFailedKnown, Exception = tEx });
                //All known exceptions are handled by the ValidationException filter 
                throw new ValidationException(new ValidationResult(tEx.Message), null, null);
            }
            catch (Exception e)
            {
                Log.Information(new { Point = CP.UnlockFailedUnknown, Exception = e });
                throw new ValidationException(new ValidationResult("ERROR_CERT_UNLOCK_FAILED"), null, null);
            }

            return await task.Task;
        }

        #endregion
        #region " Protected helper methods "

        /// <summary>
        /// Upload a locked certificate
        /// </summary>
        protected void LockedCert_Import(MemoryStream stream)
        {
            // On success the result's ids are deleted. The duplicate check runs afterwards, so a
            // result flagged as both successful and duplicate is deleted and still reported as a
            // duplicate. A result that is neither returns without error and deletes nothing.
            var result = _certLoader.Import(stream.ToArray());
            if (result.IsSuccess)
            {
                _certLoader.Delete(result.Ids);
            }
            if (result.IsDuplicate)
            {
                throw new TphbException(TranslationKey.ERROR_CERT_INVALID_DUPLICATE_THUMBPRINT);
            }
        }

        /// <summary>
        /// Unlocks and imports the first unconfirmed locked certificate
        /// </summary>
        protected void LockedCert_Unlock(string code)
        {
            var unlockId = _certLoader.ListUnconfirmed().First();
            var result = _certLoader.Import(unlockId, code);
            // Duplicate is checked before success, so a duplicate is never reported as a wrong
            // password; any other failed import counts as an invalid password.
            if (result.IsDuplicate)
            {
                throw new TphbException(TranslationKey.ERROR_CERT_INVALID_DUPLICATE_THUMBPRINT);
            }
            if (!result.IsSuccess)
            {
                throw new TphbException(TranslationKey.ERROR_CERT_PASSWORD_INVALID);
            }
            _certLoader.Delete(result.Ids);
        }

        /// <summary>
        /// Deletes all unconfirmed locked certificates
        /// </summary>
        protected void LockedCert_RemoveAll()
        {
            var files = _certLoader.ListUnconfirmed();
            _certLoader.Delete(files);
        }


        #endregion

        /// <summary>
        /// Point codes attached to the entries logged by the upload and unlock endpoints.
        /// </summary>
        private enum CP : int
        {
            UploadFailed = 0,
            RemoveFailed = 1,
            UnlockFailedUnknown = 2,
            ImportingCertificate = 3,
            UploadingCertificate = 4,
            UnlockFailedKnown = 5,
            UploadFailedKnown = 6,
            UploadFailedUnknown = 7,
        }
    }//EoC
}//EoN
