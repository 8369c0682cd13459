/*
 * Drives a link-and-code sign-in followed by printer publishing, limited to two themes. A client
 * fetches a link and code, posts them back to poll for an access token, then asks for printers to
 * be published with that token as a queued background task. The token and the current poll's
 * cancellation source are static, so every request and controller instance shares them.
 */
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common;
using BriteLio.Common.Logging;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BriteLio.Service.Controllers.v1
{
    [RestrictTheme(Theme.TP, Theme.OB)]
    public class MupController : BaseApiController
    {
        private readonly IMupManager _mupManager;
        private readonly ITaskManager _taskManager;
        private readonly ILogService _logService;

        private static CancellationTokenSource cts;

        public MupController(IMupManager mupManager, IHost host, ISettings settings, ILogService logService, ITaskManager taskManager)
            : base(host, settings, logService)
        {
            _mupManager = mupManager;
            _taskManager = taskManager;
            _logService = logService;
            var Log = _logService.GetHandler<MupController>(this);
        }

        [HttpGet]
        public async Task<Mup.Lib.Model.LinkAndCodeResponse> LinkAndCode(CancellationToken ct)
        {
            return await _mupManager.GetLinkAndCode(CancellationToken.None);
        }



        [HttpPost, ValidateModel]
        public async Task PollToken([FromBody] Mup.Lib.Model.LinkAndCodeResponse mup, CancellationToken cancellationToken)
        {
            var pollCts = new CancellationTokenSource();
            // Exchange swaps in the new source atomically and cancels the previous poll, so only
            // the latest poll keeps running.
            Interlocked.Exchange(ref cts, pollCts)?.Cancel();


            var result = await _mupManager.PollToken(mup, pollCts.Token);

            // A null result stores a null token, after which PublishPrinters returns 400 until a
            // poll succeeds.
            _userToken = result?.AccessToken;
        }

        [HttpPost]
        public IActionResult PublishPrinters()
        {

            var cancellationTokenSource = new CancellationTokenSource();

            if (string.IsNullOrWhiteSpace(_userToken))
            {
                return BadRequest();
            }

            var timeout = TimeSpan.FromMinutes(30);
            // The publish runs as a queued task with a 30-minute timeout, holding PrinterLock for
            // its whole duration. It blocks on the result because await is not allowed inside a
            // lock. The endpoint returns the task object immediately.
            var task = _taskManager.Enqueue(async () =>
            {
                lock (Config.Data.Backend.DalroTo.PrinterBackend.PrinterLock)
                {
                    _mupManager.PublishPrinters(_userToken, cancellationTokenSource.Token).GetAwaiter().GetResult();
                }
            }, timeout, cancellationTokenSource);

            return Ok(task);
        }

        private static string _userToken;
    }
}
