/*
 * Lists the task manager's tasks and reports one task's outcome over the web API. GetResult awaits
 * the task manager and folds any exception into the returned TaskResult, so the exception does not
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Common.Tasks;
using DalroTo.BriteLio.Config;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Service.Attribute.Filter;
using DalroTo.BriteLio.Service.Extensions;
using DalroTo.BriteLio.Transport.Models.Tasks;

namespace DalroTo.BriteLio.Service.Controllers.v1
{
    public class TasksController : BaseApiController
    {
        private readonly ITaskManager _taskManager;

        public TasksController(ITaskManager taskManager, IHost host, ISettings settings, ILogService logService) : base(host, settings, logService)
        {
            if (taskManager == null) throw new ArgumentNullException("taskManager");
            _taskManager = taskManager;
        }

        [HttpGet]
        [ValidateModel]
        public IEnumerable<TaskReference> GetTasks()
        {
            // Each id from the manager becomes a TaskReference holding only that id.
            return _taskManager.GetTasks().Select(id => new TaskReference { TaskId = id });
        }

        [HttpGet]
        [ValidateModel]
        public async Task<TaskResult> GetResult([FromUri] TaskReference data)
        {
            TaskResult result = new TaskResult { TaskId = data.TaskId };

            try
            {
                // HasCompleted is WaitFor's boolean result; HasFailed keeps its default on this
                // path.
                result.HasCompleted = await _taskManager.WaitFor(data);
            }
            catch (CommandException e)
            {
                result.HasCompleted = true;
                result.HasFailed = true;
                result.Errors = e.Errors;
            }
            catch (Exception)
            {
                result.HasCompleted = true;
                result.HasFailed = true;
                result.Errors = new [] { "ERROR_COMMAND_FAILED" };
            }
            return result;
        }
    }
}
