/*
 * Serves network settings over HTTP. Reads come straight from the network data manager. Writes
 * either run inline through its Action method or, for IPv4 and EAP, are wrapped in commands and
 * handed to the task manager, which returns a task reference. Changing the description also sets
 * the SNMP agent's RevisionHash to 0. EAP saves are first checked against the certificates listed
 * in the service configuration, and a missing certificate stops the request with a
 * ValidationException before anything is queued.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Commands.EAP;
using BriteLio.Config.Data.Commands.Network;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.EAP;
using BriteLio.Transport.Models.Network;
using BriteLio.Transport.Translation;

namespace BriteLio.Service.Controllers.v1
{
    public class NetworkController : BaseApiController
    {
        private readonly INetworkDataManager _networkManager;
        private readonly BriteLio.Common.Tasks.ITaskManager _taskManager;
        private readonly IServiceDataManager _serviceManager;
        private readonly ISnmpAgentManager _snmpAgentDataManager;

        public NetworkController(ILogService logService, INetworkDataManager networkManager, BriteLio.Common.Tasks.ITaskManager taskManager, IServiceDataManager serviceDataManager, ISnmpAgentManager snmpAgentDataManager, IHost host, ISettings settings)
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
            Log.Information(new { Method = nameof(GetIpV4Config) });

            return _networkManager.GetData().IpV4;
        }


        [HttpPost]
        [ValidateModel]
        public BriteLio.Transport.Models.Tasks.TaskReference SetIpV4Config([FromBody] ConfigIpV4 data)
        {
            Log.Information(new { Method = nameof(SetIpV4Config), data });

            // The change is queued here rather than applied, and the caller gets back the task
            // reference for it.
            return _taskManager.Enqueue(new IpV4ChangeCommand(_networkManager, data, false));
        }

        [HttpPost]
        [ValidateModel]
        public void SetIpV6Config([FromBody] ConfigIpV6 data)
        {
            Log.Information(new { Method = nameof(SetIpV6Config), data });

            _networkManager.Action(action =>
            {
                action.Data.IpV6 = data;
            }, false);
        }

        [HttpGet]
        [ValidateModel]
        public ConfigIpV6 GetIpV6Config()
        {
            Log.Information(new { Method = nameof(GetIpV6Config) });

            return _networkManager.GetData().IpV6;
        }

        [HttpGet]
        [ValidateModel]
        public IActionResult GetDescConfig()
        {
            Log.Information(new { Method = nameof(GetDescConfig) });

            var desc = _networkManager.GetData().Desc;
            return Ok(desc);
        }

        [HttpPost]
        [ValidateModel]
        public void SetDescConfig([FromBody] ConfigDesc data)
        {
            Log.Information(new { Method = nameof(SetDescConfig), data });

            _networkManager.Action(action =>
            {
                action.Data.Desc = data;
            }, false);

            // The SNMP agent's RevisionHash is set to 0 only after the description has been
            // written, in its own separate Action call.
            _snmpAgentDataManager.Action(action =>
            {
                action.Data.RevisionHash = 0;
            }, false);
        }

        [HttpGet]
        [ValidateModel]
        [RestrictTheme(Common.Theme.ProsOF, Common.Theme.ProsXF)]
        public EapConfig GetEap()
        {
            Log.Information(new { Method = nameof(GetEap) });

            return _networkManager.GetData().Eap;
        }

        [HttpPost]
        [ValidateModel]
        [RestrictTheme(Common.Theme.ProsOF, Common.Theme.ProsXF)]
        public BriteLio.Transport.Models.Tasks.TaskReference SetEAP([FromBody] EapConfig data)
        {
            Log.Information(new { Method = nameof(SetEAP), data });
            // This runs before enqueueing, so a bad certificate choice throws and no save command
            // is queued.
            CheckCertsExists(data);

            return _taskManager.Enqueue(new EapSaveCommand(_networkManager, data, isOrdered: true));
        }

        private void CheckCertsExists(BriteLio.Transport.Models.EAP.EapConfig data)
        {
            // Inactive EAP needs no certificates, so nothing is checked.
            if (!data.IsActive)
            {
                return;
            }

            var serviceConfig = _serviceManager.GetData();
            // certs becomes null when the service data or its CertificateConfig is null, and
            // FindCertificate then reports every thumbprint as not found.
            var certs = serviceConfig?.CertificateConfig?.DescCertificates.ToArray();
            // EAP-TLS and PEAP need a root certificate without a private key and a client
            // certificate with one. PEAP-MSCHAP needs only the root, and any other type passes
            // unchecked.
            if (data.SelectedType == EAPTypes.EAPTLS || data.SelectedType == EAPTypes.PEAP)
            {
                CheckCert(nameof(data.RootCertThumbprint), data.RootCertThumbprint, false, certs);
                CheckCert(nameof(data.ClientCertThumbprint), data.ClientCertThumbprint, true, certs);
                return;
            }

            if (data.SelectedType == EAPTypes.PEAPMSCHAP)
            {
                CheckCert(nameof(data.RootCertThumbprint), data.RootCertThumbprint, false, certs);
            }
        }

        private static void CheckCert(string name, string thumbprint, bool hasPrivateKey, IEnumerable<BriteLio.Transport.Models.Certificate.CertificateDescription> descCertificates)
        {
            if (FindCertificate(thumbprint, hasPrivateKey, descCertificates) == null)
            {
                // The exception carries the CERTIFICATE_NOT_FOUND key as its message, the property
                // name as the member and the thumbprint as the offending value.
                throw new ValidationException(new ValidationResult(TranslationKey.CERTIFICATE_NOT_FOUND.ToString(), new[] { name }), null, thumbprint);
            }
        }

        private static BriteLio.Transport.Models.Certificate.CertificateDescription FindCertificate(string thumbprint, bool hasPrivateKey, IEnumerable<BriteLio.Transport.Models.Certificate.CertificateDescription> descCertificates)
        {
            // A null, empty or whitespace thumbprint, or a missing certificate list, counts as not
            // found.
            if (string.IsNullOrWhiteSpace(thumbprint) || descCertificates == null)
            {
                return null;
            }

            // The list is filtered by private-key presence first, so a thumbprint that matches
            // only a certificate of the other kind is not found. Thumbprints are compared exactly,
            // so case matters. SingleOrDefault throws InvalidOperationException if two filtered
            // certificates share the thumbprint.
            return descCertificates.Where(desc => desc.HasPrivateKey == hasPrivateKey).SingleOrDefault(desc => desc.Thumbprint == thumbprint);
        }
    }
}
