// Stand-in for nopCommerce's Nop.Core.Domain.ScheduleTasks.ScheduleTask: a task the task runner runs every few seconds.
namespace Nop.Core.Domain.ScheduleTasks;

/// <summary>
/// Schedule task
/// </summary>
public partial class ScheduleTask : BaseEntity
{
    /// <summary>
    /// Gets or sets the name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the run period (in seconds)
    /// </summary>
    public int Seconds { get; set; }

    /// <summary>
    /// Gets or sets the type of appropriate IScheduleTask class
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// Gets or sets the value indicating whether a task is enabled
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the value indicating whether a task should be stopped on some error
    /// </summary>
    public bool StopOnError { get; set; }

    /// <summary>
    /// Gets or sets the datetime of the last start
    /// </summary>
    public DateTime? LastStartUtc { get; set; }

    /// <summary>
    /// Gets or sets the datetime of the last end
    /// </summary>
    public DateTime? LastEndUtc { get; set; }

    /// <summary>
    /// Gets or sets the datetime of the last success
    /// </summary>
    public DateTime? LastSuccessUtc { get; set; }
}
