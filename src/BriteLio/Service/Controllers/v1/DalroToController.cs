using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Service;

namespace BriteLio.Service.Controllers.v1;

/// <summary>
/// The web-api controller for DalroTo.
/// </summary>
[ExcludeFromCodeCoverage] // tested
[RestrictTheme(Theme.boc)]
public class DalroToController : BaseApiController
{
    private readonly IServiceDataManager serviceDataManager;

    /// <summary>
    /// Initializes a new instance of the DalroToController class.
    /// </summary>
    public DalroToController(IServiceDataManager serviceDataManager, IHost host, ISettings settings,
        ILogService logService) :
        base(host, settings, logService)
    {
        this.serviceDataManager = serviceDataManager;
    }

    /// <summary>
    /// Returns a default DalroTo config.
    /// </summary>
    [HttpGet]
    [ValidateModel]
    public DalroToDefConfig GetDefConfig()
    {
        return this.serviceDataManager.GetData().DalroToConfig.Def;
    }

    /// <summary>
    /// Returns a DalroTo connection config (as enumerable).
    /// </summary>
    [HttpGet]
    [ValidateModel]
    public IEnumerable<DalroToConConfig> GetConConfig()
    {
        return Enumerable.Repeat(this.serviceDataManager.GetData().DalroToConfig.Con, 1);
    }

    /// <summary>
    /// Sets a new default DalroTo config
    /// </summary>
    [HttpPost]
    [ValidateModel]
    public void SetDefConfig([FromBody] DalroToDefConfig data)
    {
        var newDefPort = data.Port;
        // The closure swaps in the new default config and then validates the whole DalroTo
        // config, so a default port that conflicts with the connection port is rejected.
        this.serviceDataManager.Action(action =>
        {
            var currentConPort = action.Data.DalroToConfig.Con.Port;
            action.Data.DalroToConfig.Def = data;
            // Validation runs on the combined object because the port conflict check spans both
            // Def and Con; checking only data would miss it.
            if (!TryValidateModel(action.Data.DalroToConfig))
            {
                const string message = "ERROR_DALROTO_PORT_CONFLICT";
                // Throwing inside the Action callback is the only way to reject the change here;
                // the exception reaches the exception filter as a bad request with key
                // ERROR_DALROTO_PORT_CONFLICT under field "general".
                throw new System.ComponentModel.DataAnnotations.ValidationException(
                    new System.ComponentModel.DataAnnotations.ValidationResult(message, new[] { "general" }), null,
                    null);
            }
        }, false);
    }

    /// <summary>
    /// Sets a new DalroTo connection config (as enumerable).
    /// </summary>
    [HttpPost]
    [ValidateModel]
    public void SetConConfig([FromBody] IEnumerable<DalroToConConfig> data)
    {
        // Only the first element of the enumerable is used; any further entries are ignored.
        var newConPort = data.FirstOrDefault()?.Port;
        this.serviceDataManager.Action(action =>
        {
            var currentDefPort = action.Data.DalroToConfig.Def.Port;
            // An empty list keeps the current connection config, so posting [] changes nothing and
            // just revalidates.
            action.Data.DalroToConfig.Con = data.FirstOrDefault() ?? action.Data.DalroToConfig.Con;
            if (!TryValidateModel(action.Data.DalroToConfig))
            {
                const string message = "ERROR_DALROTO_PORT_CONFLICT";
                throw new System.ComponentModel.DataAnnotations.ValidationException(
                    new System.ComponentModel.DataAnnotations.ValidationResult(message, new[] { "general" }), null,
                    null);
            }
        }, false);
    }
}
