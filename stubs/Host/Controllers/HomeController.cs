// Stand-in for nopCommerce's admin pages around the plug-in: the dashboard, downloads, queued e-mails, system warnings, schedule tasks
// and the store scope select.
using System.Globalization;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.ScheduleTasks;
using Nop.Web.Areas.Admin.Models.Common;

namespace Host.Controllers;

/// <summary>
/// Represents the admin pages of the host that are no order pages
/// </summary>
public class HomeController : Controller
{
    private T S<T>() => HttpContext.RequestServices.GetRequiredService<T>();

    public IActionResult Index() => View();

    public async Task<IActionResult> Download(int id)
    {
        var download = await S<IDownloadService>().GetDownloadByIdAsync(id);
        if (download == null)
            return NotFound();
        if (download.UseDownloadUrl)
            return Redirect(download.DownloadUrl);
        return File(download.DownloadBinary, download.ContentType ?? "application/octet-stream", download.Filename + download.Extension);
    }

    public async Task<IActionResult> Emails() =>
        View(await S<IRepository<QueuedEmail>>().GetAllAsync(query => query.OrderByDescending(email => email.Id)));

    public async Task<IActionResult> Warnings()
    {
        // Shows only the warnings that consumers of this event add, whereas nopCommerce runs its
        // own checks first and publishes the event with those.
        var warnings = new SystemWarningCreatedEvent();
        await S<IEventPublisher>().PublishAsync(warnings);
        return View(warnings.SystemWarnings);
    }

    [HttpPost]
    public async Task<IActionResult> ChangeStoreScopeConfiguration(int storeId, string returnUrl)
    {
        // Saves any store id without checking that the store exists, unlike nopCommerce, which
        // saves only an existing store or 0.
        await S<IGenericAttributeService>().SaveAttributeAsync(await S<IWorkContext>().GetCurrentCustomerAsync(),
            NopCustomerDefaults.AdminAreaStoreScopeConfigurationAttribute, storeId);
        return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
    }

    public async Task<IActionResult> Tasks() => View(await S<IScheduleTaskService>().GetAllTasksAsync(true));

    [HttpPost]
    public async Task<IActionResult> RunTask(int id)
    {
        var task = (await S<IScheduleTaskService>().GetAllTasksAsync(true)).First(t => t.Id == id);
        await ScheduleTaskRunner.RunAsync(HttpContext.RequestServices, task);
        S<INotificationService>().SuccessNotification($"Task '{task.Name}' ran; last success: {task.LastSuccessUtc?.ToString("u", CultureInfo.InvariantCulture) ?? "none"}");
        return RedirectToAction(nameof(Tasks));
    }
}
