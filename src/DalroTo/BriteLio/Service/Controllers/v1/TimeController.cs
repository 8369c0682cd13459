/*
 * Reads and updates the time configuration over the web API. Each setter passes a callback to the
 * time data manager's Action. That callback replaces only one section, NTP or system time, and
 * leaves the other as stored.
 */
using System.Diagnostics.CodeAnalysis;
using System.Web.Http;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Service.Attribute.Filter;
using DalroTo.BriteLio.Transport.Models.Time;

namespace DalroTo.BriteLio.Service.Controllers.v1
{
    [ExcludeFromCodeCoverage]
    public class TimeController : BaseApiController
    {
        private readonly ITimeDataManager TimeManager;

        public TimeController(ITimeDataManager TimeManager, IHost host, ISettings settings, ILogService logService) : base(host, settings, logService)
        {
            this.TimeManager = TimeManager;
        }

        [HttpGet]
        [ValidateModel]
        public TimeConfig GetConfig()
        {
            return TimeManager.GetData();
        }

        [HttpPost]
        [ValidateModel]
        public void SetTimeNtp(TimeNtpConfig data)
        {
            TimeManager.Action(
                action =>
                {
                    // Only the Ntp section is swapped: the incoming object replaces it whole, so
                    // fields it omits are not merged with the stored ones.
                    action.Data.Ntp = data;
                });
        }

        [HttpPost]
        [ValidateModel]
        public void SetTimeSys(TimeSysConfig data)
        {
            TimeManager.Action(
                action =>
                {
                    // Same pattern for the Sys section, leaving Ntp untouched.
                    action.Data.Sys = data;
                });
        }
    }
}
