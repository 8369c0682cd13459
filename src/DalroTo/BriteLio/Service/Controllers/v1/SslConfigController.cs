/*
 * Exposes SSL settings over the web API: reading the stored SSL config, listing certificate
 * descriptions filtered on whether they carry a private key, and replacing the SSL config. Writes
 * run inside the data manager's Action callback. There, each enabled certificate slot is checked
 * against the stored certificate list before the new config is assigned. A failed check throws a
 * ValidationException carrying a translation key.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web.Http;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Service.Attribute.Filter;
using DalroTo.BriteLio.Transport.Models.Certificate;
using DalroTo.BriteLio.Transport.Translation;

namespace DalroTo.BriteLio.Service.Controllers.v1
{
    [ExcludeFromCodeCoverage]
    public class SslConfigController : BaseApiController
    {
        private readonly IServiceDataManager serviceDataManager;

        public SslConfigController(IServiceDataManager serviceDataManager, IHost host, ISettings settings, ILogService logService)
            : base(host, settings, logService)
        {
            this.serviceDataManager = serviceDataManager;
        }

        [HttpPost]
        [ValidateModel]
        public IEnumerable<CertificateDescription> GetCertificateEntriesFilteredBy(CertificateFilter filter)
        {
            var certData = serviceDataManager.GetData().CertificateConfig;

            // When no certificate config is stored, the endpoint returns null rather than an empty
            // sequence.
            if (certData == null)
            {
                return null;
            }

            // Where is deferred, so the filter runs when the result is enumerated; with
            // HasPrivateKey true, only entries holding a key remain.
            return certData.DescCertificates.Where(c => c.HasPrivateKey == filter.HasPrivateKey);
        }

        [HttpGet]
        [ValidateModel]
        public SslConfig GetConfig()
        {
            return serviceDataManager.GetData().SslConfig;
        }

        [HttpPost]
        [ValidateModel]
        public void SetConfig(SslConfig data)
        {
            serviceDataManager.Action(
                action =>
                {
                    // A slot is checked only when its Use flag is set, so a disabled slot may hold
                    // any thumbprint; a throw here leaves the assignment below unreached.
                    if (data.UseWebServerCertificate)
                    {
                        ValidateCertificate(action.Data.CertificateConfig.DescCertificates, "WebServerCertificate", data.WebServerCertificate);
                    }
                    if (data.UseRootPrintCertificate)
                    {
                        ValidateCertificate(action.Data.CertificateConfig.DescCertificates, "RootPrintCertificate", data.RootPrintCertificate);
                    }
                    if (data.UseClientPrintCertificate)
                    {
                        ValidateCertificate(action.Data.CertificateConfig.DescCertificates, "ClientPrintCertificate", data.ClientPrintCertificate);
                    }
                    action.Data.SslConfig = data;
                });
        }

        private void ValidateCertificate(IEnumerable<CertificateDescription> certificates, string name, string thumbprint)
        {
            // A thumbprint passes only if exactly one private-key entry matches it: no match gives
            // null and the validation error, while two matches make SingleOrDefault throw
            // InvalidOperationException.
            if (certificates.Where(desc => desc.HasPrivateKey).SingleOrDefault(desc => desc.Thumbprint == thumbprint) == null)
            {
                ThrowValidationError(name, thumbprint);
            }
        }

        private void ThrowValidationError(string name, string cert)
        {
            // The translation key becomes the error message and the slot name the member name; the
            // rejected thumbprint travels as the exception's value.
            throw new ValidationException(new ValidationResult(TranslationKey.INVALID_CERTIFICATE.ToString(), new[] { name }), null, cert);
        }
    }
}
