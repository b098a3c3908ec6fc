// Stand-in for nopCommerce's Nop.Services.ScheduleTasks.IScheduleTaskService: the stored schedule tasks.
using Nop.Core.Domain.ScheduleTasks;

namespace Nop.Services.ScheduleTasks;

/// <summary>
/// Task service interface
/// </summary>
public partial interface IScheduleTaskService
{
    /// <summary>
    /// Deletes a task
    /// </summary>
    /// <param name="task">Task</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task DeleteTaskAsync(ScheduleTask task);

    /// <summary>
    /// Gets a task by its type
    /// </summary>
    /// <param name="type">Task type</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the schedule task, or null</returns>
    Task<ScheduleTask> GetTaskByTypeAsync(string type);

    /// <summary>
    /// Gets all tasks
    /// </summary>
    /// <param name="showHidden">A value indicating whether to show hidden (disabled) records</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the list of tasks</returns>
    Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false);

    /// <summary>
    /// Inserts a task
    /// </summary>
    /// <param name="task">Task</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task InsertTaskAsync(ScheduleTask task);

    /// <summary>
    /// Updates the task
    /// </summary>
    /// <param name="task">Task</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task UpdateTaskAsync(ScheduleTask task);
}
