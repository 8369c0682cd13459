using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Extensions;
using BriteLio.Common.Logging;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Commands.Network;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Service.Controllers.v1;

/// <summary>
/// The web-api controller for wlan handling.
/// </summary>
public class WlanController : BaseApiController
{
    /// <summary>
    /// Always returned in place of the stored password, so GET never exposes the real WLAN key.
    /// </summary>
    private const string WlanPasswordCensored = "************";
    private readonly ITaskManager _taskManager;
    private readonly IWlanManager _wlanManager;

    /// <summary>
    /// Initializes a new instance of the WlanController class.
    /// </summary>
    public WlanController(IWlanManager wlanManager, ITaskManager taskManager, IHost host, ISettings settings,
        ILogService logService) : base(host, settings, logService)
    {
        _wlanManager = wlanManager ?? throw new ArgumentNullException("wlanManager");
        _taskManager = taskManager ?? throw new ArgumentNullException("taskManager");
    }

    /// <summary>
    /// Returns wlan config data.
    /// </summary>
    [HttpGet]
    [ValidateModel]
    public IActionResult GetWlanConfig()
    {
        var config = _wlanManager.GetData();
        // Overwrites the password on the object returned by GetData before it is serialized.
        config.Password = WlanPasswordCensored;
        return Ok(config);
    }

    /// <summary>
    /// Sets wlan configuration data.
    /// </summary>
    [HttpPost]
    [ValidateModel]
    public IActionResult SetWlanConfig([FromBody] WlanConfig config)
    {
        // Saving runs as a background task; the client gets a task reference and polls
        // TasksController.GetResult for the outcome.
        var cmd = new WlanSaveCommand(_wlanManager, config, true);
        var taskReference = _taskManager.Enqueue(cmd);

        return Ok(taskReference);
    }

    /// <summary>
    /// Returns list of available wlan networks.
    /// </summary>
    [HttpGet]
    public IActionResult ListNetworks(bool showHidden = false)
    {
        // Networks with blank SSIDs are hidden unless showHidden is set. Because Unique runs after
        // sorting, it keeps the connected or strongest entry for each SSID.
        return Ok(_wlanManager.List()
            .Where(network =>
                showHidden || !string.IsNullOrWhiteSpace(network.SSID)) // filter networks with empty name
            .OrderByDescending(network => network.Connected) // display network at first that is currently connected
            .ThenByDescending(network => network.SignalPercent) // display network by signal strength
            .Unique(network => network.SSID) // return only networks with unique names
        );
    }

    /// <summary>
    /// Disconnects from wlan network and stops whole network service.
    /// </summary>
    [HttpGet]
    [ValidateModel]
    public IActionResult Disconnect()
    {
        try
        {
            _wlanManager.Disconnect();
            return Ok();
        }
        catch (Exception e)
        {
            Log.Error(e.Message);
            // The exception is only logged; the client gets the current ModelState rather than the
            // error message.
            return BadRequest(ModelState);
        }
    }
}
