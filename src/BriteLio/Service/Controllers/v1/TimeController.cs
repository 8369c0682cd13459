using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Time;

namespace BriteLio.Service.Controllers.v1;

/// <summary>
/// The web-api controller for time data.
/// </summary>
public class TimeController : BaseApiController
{
    /// <summary>
    /// Time settings are read and written only through this manager; this controller keeps no state
    /// of its own.
    /// </summary>
    private readonly ITimeDataManager TimeManager;

    /// <summary>
    /// Initializes a new instance of the TimeController class.
    /// </summary>
    public TimeController(ITimeDataManager timeManager, IHost host, ISettings settings, ILogService logService) :
        base(host, settings, logService)
    {
        this.TimeManager = timeManager;
    }

    /// <summary>
    /// Returns current time settings.
    /// </summary>
    [HttpGet]
    [ValidateModel]
    public TimeConfig GetConfig()
    {
        return this.TimeManager.GetData();
    }

    /// <summary>
    /// Sets time server settings.
    /// </summary>
    [HttpPost]
    [ValidateModel]
    public void SetTimeNtp([FromBody] TimeNtpConfig data)
    {
        // Only the NTP part is replaced; Sys is left untouched. The whole TimeNtpConfig object is
        // swapped in, so omitted fields take the model defaults.
        this.TimeManager.Action(action => { action.Data.Ntp = data; }, false);
    }

    /// <summary>
    /// Sets local time on system.
    /// </summary>
    [HttpPost]
    [ValidateModel]
    public void SetTimeSys([FromBody] TimeSysConfig data)
    {
        // Only the system time part is replaced; the NTP part is left untouched.
        this.TimeManager.Action(action => { action.Data.Sys = data; }, false);
    }
}
