using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Certificate;
using BriteLio.Transport.Translation;

namespace BriteLio.Service.Controllers.v1
{
    /// <summary>
    /// Handles request regarding the ssl configuration
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SslConfigController : BaseApiController
    {
        private readonly IServiceDataManager serviceDataManager;

        /// <summary>
        /// Creates an instance of the <see cref="SslConfigController"/> class
        /// </summary>
        /// <param name="serviceDataManager"></param>
        /// <param name="host"></param>
        /// <param name="settings"></param>
        /// <param name="logService"></param>
        public SslConfigController(IServiceDataManager serviceDataManager, IHost host, ISettings settings, ILogService logService) : base(host, settings, logService)
        {
            this.serviceDataManager = serviceDataManager;
        }

        /// <summary>
        /// Gets a certificate entries of the service filtered by the certificate filter
        /// </summary>
        /// <param name="filter">The certificate filter</param>
        /// <returns>A set of certificate descriptions</returns>
        [HttpPost]
        [ValidateModel]
        public IEnumerable<CertificateDescription> GetCertificateEntriesFilteredBy([FromBody] CertificateFilter filter)
        {
            var config = serviceDataManager.GetData().CertificateConfig;
            // Returns null rather than an empty set when no certificate config is stored.
            return config?.DescCertificates.Where(c => c.HasPrivateKey == filter.HasPrivateKey);
        }

        /// <summary>
        /// Gets the ssl configuration of the service
        /// </summary>
        /// <returns>The ssl configuration</returns>
        [HttpGet]
        [ValidateModel]
        public SslConfig GetConfig()
        {
            return serviceDataManager.GetData().SslConfig;
        }

        /// <summary>
        /// Sets the ssl configuration of the service
        /// </summary>
        /// <param name="data">The ssl configuration</param>
        [HttpPost]
        [ValidateModel]
        public void SetConfig([FromBody] SslConfig data)
        {
            serviceDataManager.Action(action =>
            {
                // Each certificate is checked only when its use flag is set, so a disabled slot
                // may hold any thumbprint, including an empty one.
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
                // Assigned only after every enabled certificate passed validation, since a failing
                // check throws before this line and the stored config stays unchanged.
                action.Data.SslConfig = data;
            }, false);
        }

        private void ValidateCertificate(IEnumerable<CertificateDescription> certificates, string name, string thumbprint)
        {
            // Only entries with a private key qualify; a stored certificate without one is
            // rejected like an unknown thumbprint.
            var certDescs = certificates.Where(desc => desc.HasPrivateKey);
            // SingleOrDefault throws InvalidOperationException, not a validation error, if two
            // private-key entries share the thumbprint; no match yields null.
            var result = certDescs.SingleOrDefault(desc => desc.Thumbprint == thumbprint);
            if (result == null)
            {
                ThrowValidationError(name, thumbprint);
            }
        }

        private void ThrowValidationError(string name, string cert)
        {
            // The translation key is the error message and the field name is the member, so the
            // client can show a localized message on that field; the thumbprint is passed as the
            // rejected value.
            throw new ValidationException(new ValidationResult(TranslationKey.InvalidCertificateSelection.ToString(), new[] { name }), null, cert);
        }
    }
}
