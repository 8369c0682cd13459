using Microsoft.AspNetCore.Mvc;
using BriteLio.Common;
using BriteLio.Common.Certificates;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Backend.PersonalPrinting;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.PersonalPrinting;
using BriteLio.Transport.Models.PersonalPrinting.RequestModel;
using BriteLio.Transport.Translation;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace BriteLio.Service.Controllers.v1
{
    [RestrictTheme(Theme.DAP)]
    public class PersonalPrintingController : BaseApiController
    {
        private readonly IPersonalPrintingMappingManager _mappingManager;
        private readonly IPPActivityManager _activity;
        private readonly ICertificateLoader _certLoader;
        private readonly IExternPPServerBackend _ppServerBknd;
        private readonly ICardReaderBackend _cardReaderBackend;

        public PersonalPrintingController(
            [NotNull] IPersonalPrintingMappingManager mappingManager,
            [NotNull] IPPActivityManager activity,
            [NotNull] ICertificateLoader certLoader,
            [NotNull] IExternPPServerBackend ppServerBknd,
            [NotNull] ICardReaderBackend cardReaderBackend,
            [NotNull] IHost host,
            [NotNull] ISettings settings,
            [NotNull] ILogService logService)
            : base(host, settings, logService)
        {
            _mappingManager = mappingManager;
            _activity = activity;
            _certLoader = certLoader;
            _ppServerBknd = ppServerBknd;
            _cardReaderBackend = cardReaderBackend;
        }

        [HttpGet]
        [ValidateModel]
        public PPRequestModel GetConfig()
        {
            return _mappingManager.GetData();
        }

        [HttpPost]
        [ValidateModel]
        public void SetConfig([FromBody] PPRequestModel conf)
        {
            // Runs before saving, so a configuration naming a client certificate as the server
            // certificate is never stored.
            HasRootCertsOnly(conf);

            _mappingManager.Action(action =>
            {
                // The posted model replaces the stored configuration entirely.
                action.Data = conf;
            }, false);
        }

        [HttpPost]
        [ValidateModel]
        public void Reader([FromBody] PPReader[] readers)
        {
            _mappingManager.Action(action =>
            {
                // Replaces the reader list as a whole. Readers not in the posted array are
                // dropped.
                action.Data.Readers = readers;
            }, false);
        }

        [HttpPost]
        [ValidateModel]
        public void PullPrintingUrl([FromBody] PullPrintingConfig pp)
        {
            // Changes only the pull-printing address, inside the guarded action, so other settings
            // stay as stored.
            _mappingManager.Action(action =>
            {
                action.Data.PullPrinting.Uri = pp.Uri;
            }, false);
        }

        /// <summary>
        /// request version and activation state of external pp services
        /// </summary>
        [HttpPost]
        [ValidateModel]
        public PPVersionResponse CheckServerVersion([FromBody, NotNull] PPRequestModel servers)
        {
            return _ppServerBknd.RequestServersVersion(servers);
        }

        /// <summary>
        /// Refresh currently usable physical card readers connected to the backend server
        /// </summary>
        [HttpGet]
        public ActionResult<PPReader[]> RefreshReader()
        {
            return Ok(_cardReaderBackend.GetUsbCardReaders());
        }

        [HttpGet]
        public PPActivity GetActivity()
        {
            return _activity.GetData();
        }

        private void HasRootCertsOnly(PPRequestModel conf)
        {
            // A null thumbprint means no root CA is configured, so there is nothing to check.
            if (conf.PersonalPrinting.Settings.CertificateThumbprint == null)
            {
                // no root ca
                return;
            }

            var allCertificates = _certLoader.Store.List();

            // get all certificates without a private key
            var certificates = allCertificates.Where(cert => !cert.HasPrivateKey);
            
            // check if we already have configured a root-ca server certificate
            bool isRootCa = certificates.Any(cert => conf.PersonalPrinting.Settings.CertificateThumbprint.Equals(cert.Fingerprint));
            // A match among keyless certificates is accepted straight away, even if a keyed
            // certificate has the same fingerprint.
            if (isRootCa)
            {
                // everything is ok, abort check here
                return;
            }

            // check if this was a client certificate
            var hasClientCert = allCertificates.Any(cert => cert.Fingerprint.Equals(conf.PersonalPrinting.Settings.CertificateThumbprint));
            // A thumbprint found in no stored certificate is also accepted here. Only a thumbprint
            // matching a certificate with a private key is rejected.
            if (!hasClientCert)
            {
                // no client certificate, abort check here
                return;
            }

            // if we are here this means the selected pp-server certificate was a client certificate
            // so reject the configuration request with a validation Exception
            var validationResult = new ValidationResult(TranslationKey.FAILED_CERTIFICATE_SERVER.ToString(), new[] { "CertificateThumbprint" });
            // The rejected thumbprint is returned as the offending value, with the field named
            // CertificateThumbprint.
            throw new ValidationException(validationResult, null, conf.PersonalPrinting.Settings.CertificateThumbprint);
        }
    }
}
