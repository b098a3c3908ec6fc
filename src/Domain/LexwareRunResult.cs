namespace MelveVo.Plugin.Misc.LexwareOffice.Domain;

/// <summary>
/// Represents the result of a housekeeping run
/// </summary>
public class LexwareRunResult
{
    /// <summary>
    /// Gets or sets the number of due records that were processed
    /// </summary>
    public int Processed { get; set; }

    /// <summary>
    /// Gets or sets the number of successfully processed records
    /// </summary>
    public int Succeeded { get; set; }

    /// <summary>
    /// Gets or sets the number of failed records
    /// </summary>
    public int Failed { get; set; }

    /// <summary>
    /// Gets or sets the number of skipped records
    /// </summary>
    public int Skipped { get; set; }

    /// <summary>
    /// Gets or sets the number of documents that were sent to customers
    /// </summary>
    public int DocumentsSent { get; set; }

    /// <summary>
    /// Gets or sets the number of refunds whose credit note was created
    /// </summary>
    public int RefundsCreated { get; set; }

    /// <summary>
    /// Gets or sets the number of failed refunds
    /// </summary>
    public int RefundsFailed { get; set; }

    /// <summary>
    /// Gets or sets the number of orders that were marked as paid in nopCommerce
    /// </summary>
    public int OrdersMarkedPaid { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether another run was already in progress
    /// </summary>
    public bool IsBusy { get; set; }

    /// <summary>
    /// Gets the error messages of the failed records
    /// </summary>
    public IList<string> Errors { get; } = new List<string>();
}
