/*
 * Web API endpoints that read and write the Def and Con sections of DalroToConfig in the service
 * data. Reads go through GetData. Writes run inside the manager's Action callback, which assigns
 * the section and then validates the whole data object.
 */
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Service.Attribute.Filter;
using DalroTo.BriteLio.Service.Extensions;
using DalroTo.BriteLio.Transport.Models.Service;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web.Http;

namespace DalroTo.BriteLio.Service.Controllers.v1
{
    [ExcludeFromCodeCoverage]
    public class DalroToController : BaseApiController
    {
        private readonly IServiceDataManager serviceDataManager;

        public DalroToController(IServiceDataManager serviceDataManager, IHost host, ISettings settings, ILogService logService) : base(host, settings, logService)
        {
            this.serviceDataManager = serviceDataManager;
        }

        [HttpGet]
        [ValidateModel]
        public DalroToDefConfig GetDefConfig()
        {
            return serviceDataManager.GetData()
                                     .DalroToConfig
                                     .Def;
        }

        [HttpPost]
        [ValidateModel]
        public void SetDefConfig(DalroToDefConfig data)
        {
            serviceDataManager.Action(action =>
            {
                action.Data.DalroToConfig.Def = data;
                this.ValidateModel(action.Data);
            });
        }

        [HttpGet]
        [ValidateModel]
        public IEnumerable<DalroToConConfig> GetConConfig()
        {
            // Con is a single object, returned as a one-element collection; SetConConfig accepts
            // the same shape.
            return new[] { serviceDataManager.GetData().DalroToConfig.Con };

        }

        [HttpPost]
        [ValidateModel]
        public void SetConConfig(IEnumerable<DalroToConConfig> data)
        {
            serviceDataManager.Action(action =>
            {
                // Only the first element is used. An empty collection or a null first element
                // keeps the current Con, and a null collection throws from FirstOrDefault.
                action.Data.DalroToConfig.Con = data.FirstOrDefault() ?? action.Data.DalroToConfig.Con;
                this.ValidateModel(action.Data);
            });
        }
    }
}
