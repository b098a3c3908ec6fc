// Stand-in for nopCommerce's Nop.Services.ScheduleTasks.ScheduleTaskService: ScheduleTask rows.
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;

namespace Nop.Services.ScheduleTasks;

/// <summary>
/// Task service
/// </summary>
public partial class ScheduleTaskService : IScheduleTaskService
{
    #region Fields

    private readonly IRepository<ScheduleTask> _taskRepository;

    #endregion

    #region Ctor

    public ScheduleTaskService(IRepository<ScheduleTask> taskRepository)
    {
        _taskRepository = taskRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Deletes a task
    /// </summary>
    /// <param name="task">Task</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task DeleteTaskAsync(ScheduleTask task)
    {
        await _taskRepository.DeleteAsync(task);
    }

    /// <summary>
    /// Gets a task by its type
    /// </summary>
    /// <param name="type">Task type</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the schedule task, or null</returns>
    public virtual async Task<ScheduleTask> GetTaskByTypeAsync(string type)
    {
        if (string.IsNullOrWhiteSpace(type))
            return null;

        var tasks = await _taskRepository.GetAllAsync(query => query
            .Where(task => string.Equals(task.Type, type, StringComparison.InvariantCultureIgnoreCase))
            .OrderByDescending(task => task.Id));

        return tasks.FirstOrDefault();
    }

    /// <summary>
    /// Gets all tasks
    /// </summary>
    /// <param name="showHidden">A value indicating whether to show hidden (disabled) records</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the list of tasks</returns>
    public virtual async Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false)
    {
        return await _taskRepository.GetAllAsync(query =>
        {
            if (!showHidden)
                query = query.Where(task => task.Enabled);

            return query.OrderByDescending(task => task.Seconds);
        });
    }

    /// <summary>
    /// Inserts a task
    /// </summary>
    /// <param name="task">Task</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertTaskAsync(ScheduleTask task)
    {
        ArgumentNullException.ThrowIfNull(task);

        await _taskRepository.InsertAsync(task);
    }

    /// <summary>
    /// Updates the task
    /// </summary>
    /// <param name="task">Task</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task UpdateTaskAsync(ScheduleTask task)
    {
        await _taskRepository.UpdateAsync(task);
    }

    #endregion
}
