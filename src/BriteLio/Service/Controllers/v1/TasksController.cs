using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Common.Tasks;
using BriteLio.Config;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Tasks;

namespace BriteLio.Service.Controllers.v1;

/// <summary>
/// The web-api controller for task data.
/// </summary>
public class TasksController : BaseApiController
{
    private readonly ITaskManager _taskManager;

    /// <summary>
    /// Initializes a new instance of the TasksController class.
    /// </summary>
    public TasksController(ITaskManager taskManager, IHost host, ISettings settings, ILogService logService)
        : base(host, settings, logService)
    {
        _taskManager = taskManager ?? throw new ArgumentNullException("taskManager");
    }


    /// <summary>
    /// Returns list of currently running tasks.
    /// </summary>
    [HttpGet]
    [ValidateModel]
    public IEnumerable<TaskReference> GetTasks()
    {
        // Each running task id is wrapped in a TaskReference so clients can pass it back to
        // GetResult; the sequence is lazy and is enumerated when the response is serialized.
        return _taskManager.GetTasks()
            .Select(id =>
            {
                return new TaskReference
                {
                    TaskId = id
                };
            });
    }

    /// <summary>
    /// Returns result for requested task id from TaskManager. Makes sure to release TaskManagers result queue!
    /// </summary>
    [HttpGet]
    [ValidateModel]
    public async Task<TaskResult> GetResult(TaskReference data)
    {
        var result = new TaskResult
        {
            TaskId = data.TaskId
        };
        // Every failure is turned into a completed, failed result instead of an error response, so
        // a client polling this endpoint always gets a TaskResult body.
        try
        {
            // HasCompleted is whatever WaitFor reports; false means the task is still running and
            // the client should ask again.
            result.HasCompleted = await _taskManager.WaitFor(data, Log);
        }
        catch (CommandException e)
        {
            result.HasCompleted = true;
            result.HasFailed = true;
            // CommandException carries its own list of error keys, which are passed through
            // unchanged.
            result.Errors = e.Errors;
        }
        catch (System.ComponentModel.DataAnnotations.ValidationException e)
        {
            result.HasCompleted = true;
            result.HasFailed = true;
            result.Errors = new[] { e.Message };
        }
        catch (Exception)
        {
            result.HasCompleted = true;
            result.HasFailed = true;
            // Any other exception is reported under one generic key, so its message never reaches
            // the client.
            result.Errors = new[] { "ERROR_COMMAND_FAILED" };
        }

        return result;
    }
}
