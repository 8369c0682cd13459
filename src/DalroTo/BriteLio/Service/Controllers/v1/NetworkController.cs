/*
 * Web API endpoints for the network settings held by the network data manager: IPv4, IPv6,
 * description and EAP. IPv4 and EAP changes are wrapped in commands and queued on the task
 * manager, so the caller receives a TaskReference instead of waiting. IPv6 and description are
 * written directly through Action. Each method writes Enter and Exit log entries around its work.
 * EAP saves are refused with a ValidationException when an active configuration names certificates
 * that the service certificate config does not contain.
 */
namespace DalroTo.BriteLio.Service.Controllers.v1
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using System.Web.Http;

    using DalroTo.BriteLio.Common.Logging;
    using DalroTo.BriteLio.Common.Tasks;
    using DalroTo.BriteLio.Config.Data.Commands.EAP;
    using DalroTo.BriteLio.Config.Data.Commands.Network;
    using DalroTo.BriteLio.Config.Data.Manager;
    using DalroTo.BriteLio.Config.Hosting;
    using DalroTo.BriteLio.Service.Attribute.Filter;
    using DalroTo.BriteLio.Service.Extensions;
    using DalroTo.BriteLio.Transport.Models.Certificate;
    using DalroTo.BriteLio.Transport.Models.Network;
    using DalroTo.BriteLio.Transport.Models.Tasks;
    using DalroTo.BriteLio.Transport.Models.EAP;
    using DalroTo.BriteLio.Transport.Translation;

    [ExcludeFromCodeCoverage]
    public class NetworkController : BaseApiController
    {
        private readonly INetworkDataManager _networkManager;
        private readonly ITaskManager _taskManager;
        private readonly IServiceDataManager _serviceManager;
        private readonly ISnmpAgentManager _snmpAgentDataManager;

        public NetworkController(
            ILogService logService,
            INetworkDataManager networkManager,
            ITaskManager taskManager,
            IServiceDataManager serviceDataManager,
            ISnmpAgentManager snmpAgentDataManager,
            IHost host,
            ISettings settings)
            : base(host, settings, logService)
        {
            _networkManager = networkManager;
            _taskManager = taskManager;
            _serviceManager = serviceDataManager;
            _snmpAgentDataManager = snmpAgentDataManager;
        }

        [HttpGet]
        [ValidateModel]
        public ConfigIpV4 GetIpV4Config()
        {
            Log.Write(CodePoint.Enter, new { Method = "GetIpV4Config" });
            var result = _networkManager.GetData().IpV4;
            Log.Write(CodePoint.Exit, "GetIpV4Config");
            return result;
        }

        [HttpPost]
        [ValidateModel]
        public TaskReference SetIpV4Config(ConfigIpV4 data)
        {
            Log.Write(CodePoint.Enter, new { Method = "SetIpV4Config", data });
            // The result is a reference to the queued task, not the outcome of the change.
            var result = _taskManager.Enqueue(new IpV4ChangeCommand(_networkManager, data, false));
            Log.Write(CodePoint.Exit, "SetIpV4Config");
            return result;
        }

        [HttpPost]
        [ValidateModel]
        public void SetIpV6Config(ConfigIpV6 data)
        {
            Log.Write(CodePoint.Enter, new { Method = "SetIpV6Config", data });
            _networkManager.Action(action =>
            {
                action.Data.IpV6 = data;
            });
            Log.Write(CodePoint.Exit, "SetIpV6Config");
        }

        [HttpGet]
        [ValidateModel]
        public ConfigIpV6 GetIpV6Config()
        {
            Log.Write(CodePoint.Enter, new { Method = "GetIpV6Config" });
            var result = _networkManager.GetData().IpV6;
            Log.Write(CodePoint.Exit, "GetIpV6Config");
            return result;
        }

        [HttpGet]
        [ValidateModel]
        public ConfigDesc GetDescConfig()
        {
            Log.Write(CodePoint.Enter, new { Method = "GetDescConfig" });
            var result = _networkManager.GetData().Desc;
            Log.Write(CodePoint.Exit, new { Method = "GetDescConfig" });
            return result;
        }

        [HttpPost]
        [ValidateModel]
        public void SetDescConfig(ConfigDesc data)
        {
            Log.Write(CodePoint.Enter, new { Method = "SetDescConfig", data });
            _networkManager.Action(action => { action.Data.Desc = data; });
            // Runs after the description is saved and sets the SNMP agent's RevisionHash to 0 in
            // its own data; the two writes are separate calls.
            _snmpAgentDataManager.Action(action => { action.Data.RevisionHash = 0; });
            Log.Write(CodePoint.Exit, new { Method = "SetDescConfig" });
        }

        [HttpGet]
        [ValidateModel]
        public EapConfig GetEap()
        {
            Log.Write(CodePoint.Enter, new { Method = "GetEap" });
            var result = _networkManager.GetData().Eap;
            Log.Write(CodePoint.Exit, new { Method = "GetEap" });
            return result;
        }

        [HttpPost]
        [ValidateModel]
        public TaskReference SetEap(EapConfig data)
        {
            Log.Write(CodePoint.Enter, new { Method = "SetEap", data });

            // Runs before enqueueing, so a missing certificate throws here and no task is created.
            // MibeZaExceptionFilterAttribute maps such a ValidationException to the
            // ToBadRequestResponse response carrying its message.
            CheckCertsExists(data);

            var result = _taskManager.Enqueue(new EapSaveCommand(_networkManager, data, true));
            Log.Write(CodePoint.Exit, new { Method = "SetEap" });
            return result;
        }

        void CheckCertsExists(EapConfig data)
        {
            // Inactive EAP settings are saved without any certificate check.
            if (!data.IsActive)
            {
                return;
            }

            var serviceConfig = _serviceManager.GetData();

            // Null when the service data or its CertificateConfig is missing.
            CertificateDescription[] certConfig = serviceConfig?.CertificateConfig?.DescCertificates.ToArray();

            // EAPTLS and EAPTTLSWithMD5 need a root certificate without a private key and a client
            // certificate with one. PEAP needs only the root, and any other type is not checked.
            switch (data.SelectedType)
            {
                case EAPTypes.EAPTLS:
                case EAPTypes.EAPTTLSWithMD5:
                    CheckCert(nameof(data.RootCertThumbprint), data.RootCertThumbprint, false, certConfig);
                    CheckCert(nameof(data.ClientCertThumbprint), data.ClientCertThumbprint, true, certConfig);
                    break;
                case EAPTypes.PEAP:
                    CheckCert(nameof(data.RootCertThumbprint), data.RootCertThumbprint, false, certConfig);
                    break;
            }
        }

        static void CheckCert(string name, string thumbprint, bool hasPrivateKey, IEnumerable<CertificateDescription> certConfig)
        {
            if (HasCertificate(thumbprint, hasPrivateKey, certConfig) == null)
            {
                // The ValidationResult carries the ERROR_CERT_NOT_FOUND key as message and the
                // property name as member, and the thumbprint is passed as the value.
                throw new ValidationException(new ValidationResult(TranslationKey.ERROR_CERT_NOT_FOUND.ToString(), new List<string> { name }), null, thumbprint);
            }
        }

        static CertificateDescription HasCertificate(string thumbprint, bool hasPrivateKey, IEnumerable<CertificateDescription> descCertificates)
        {
            // A blank thumbprint counts as not found, so an active configuration with an empty
            // required thumbprint is rejected.
            if (string.IsNullOrWhiteSpace(thumbprint))
            {
                return null;
            }

            // The private key flag must match exactly: a root thumbprint stored with HasPrivateKey
            // true is not found by the root check, which passes false. Thumbprints compare with
            // ordinal, case-sensitive equality, and two matching entries make SingleOrDefault
            // throw InvalidOperationException.
            return descCertificates.Where(desc => desc.HasPrivateKey == hasPrivateKey)
                                   .SingleOrDefault(desc => desc.Thumbprint == thumbprint);
        }
    }
}
