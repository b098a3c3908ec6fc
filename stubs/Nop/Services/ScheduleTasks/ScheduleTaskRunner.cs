// Stand-in for nopCommerce's Nop.Services.ScheduleTasks.ScheduleTaskRunner: runs a stored task in its own scope and stamps its run times.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.Logging;

namespace Nop.Services.ScheduleTasks;

/// <summary>
/// Schedule task runner
/// </summary>
public static partial class ScheduleTaskRunner
{
    #region Utilities

    /// <summary>
    /// Find the type a task names: an assembly-qualified name, else a full name in one of the loaded assemblies
    /// </summary>
    /// <param name="typeName">Type name of the task</param>
    /// <returns>Type, or null</returns>
    private static Type FindTaskType(string typeName)
    {
        if (string.IsNullOrWhiteSpace(typeName))
            return null;

        var type = Type.GetType(typeName, false);
        if (type != null)
            return type;

        var fullName = typeName.Split(',')[0].Trim();

        return AppDomain.CurrentDomain.GetAssemblies()
            .Select(assembly => assembly.GetType(fullName, false))
            .FirstOrDefault(assemblyType => assemblyType != null);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Run a task: resolve its type in a new scope and execute it; stamp its start, end and success times
    /// </summary>
    /// <param name="serviceProvider">Root service provider</param>
    /// <param name="task">Schedule task</param>
    /// <param name="throwException">A value indicating whether exception should be thrown if some error happens</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public static async Task RunAsync(IServiceProvider serviceProvider, ScheduleTask task, bool throwException = false)
    {
        ArgumentNullException.ThrowIfNull(task);

        await using var scope = serviceProvider.CreateAsyncScope();
        var scheduleTaskService = scope.ServiceProvider.GetRequiredService<IScheduleTaskService>();

        task.LastStartUtc = DateTime.UtcNow;
        await scheduleTaskService.UpdateTaskAsync(task);

        try
        {
            var type = FindTaskType(task.Type)
                ?? throw new InvalidOperationException($"Type of the schedule task '{task.Name}' ({task.Type}) cannot be found");

            var instance = scope.ServiceProvider.GetService(type) ?? ActivatorUtilities.CreateInstance(scope.ServiceProvider, type);
            if (instance is not IScheduleTask scheduleTask)
                throw new InvalidOperationException($"Type of the schedule task '{task.Name}' ({task.Type}) is no IScheduleTask");

            await scheduleTask.ExecuteAsync();

            task.LastEndUtc = task.LastSuccessUtc = DateTime.UtcNow;
            await scheduleTaskService.UpdateTaskAsync(task);
        }
        catch (Exception exception)
        {
            if (task.StopOnError)
                task.Enabled = false;
            task.LastEndUtc = DateTime.UtcNow;
            await scheduleTaskService.UpdateTaskAsync(task);

            await scope.ServiceProvider.GetRequiredService<ILogger>()
                .ErrorAsync($"Error while running the '{task.Name}' schedule task. {exception.Message}", exception);

            if (throwException)
                throw;
        }
    }

    /// <summary>
    /// Run every enabled task whose period has passed since its last start
    /// </summary>
    /// <param name="serviceProvider">Root service provider</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public static async Task RunDueTasksAsync(IServiceProvider serviceProvider)
    {
        IList<ScheduleTask> tasks;
        await using (var scope = serviceProvider.CreateAsyncScope())
            tasks = await scope.ServiceProvider.GetRequiredService<IScheduleTaskService>().GetAllTasksAsync();

        foreach (var task in tasks)
        {
            if (task.LastStartUtc.HasValue && task.LastStartUtc.Value.AddSeconds(task.Seconds) > DateTime.UtcNow)
                continue;

            await RunAsync(serviceProvider, task);
        }
    }

    #endregion
}
