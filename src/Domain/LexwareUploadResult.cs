namespace MelveVo.Plugin.Misc.LexwareOffice.Domain;

/// <summary>
/// Represents the result of a single order upload
/// </summary>
public class LexwareUploadResult
{
    /// <summary>
    /// Represents the upload outcome
    /// </summary>
    public enum UploadOutcome
    {
        /// <summary>
        /// Failed (see error message)
        /// </summary>
        Failed = 0,

        /// <summary>
        /// Uploaded successfully
        /// </summary>
        Uploaded = 10,

        /// <summary>
        /// Already uploaded in an earlier request
        /// </summary>
        AlreadyUploaded = 20,

        /// <summary>
        /// Skipped
        /// </summary>
        Skipped = 30
    }

    /// <summary>
    /// Gets or sets the upload outcome
    /// </summary>
    public UploadOutcome Outcome { get; set; } = UploadOutcome.Failed;

    /// <summary>
    /// Gets or sets the created document (invoice/voucher) id
    /// </summary>
    public string InvoiceId { get; set; }

    /// <summary>
    /// Gets or sets the created document (invoice) number
    /// </summary>
    public string InvoiceNumber { get; set; }

    /// <summary>
    /// Gets or sets the resulting Lexware document status
    /// </summary>
    public string InvoiceStatus { get; set; }

    /// <summary>
    /// Gets or sets the document's total amount
    /// </summary>
    public decimal InvoiceTotal { get; set; }

    /// <summary>
    /// Gets or sets the contact id that was used or created
    /// </summary>
    public string ContactId { get; set; }

    /// <summary>
    /// Gets or sets the error message
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the error details (exception message, HTTP response)
    /// </summary>
    public string ErrorDetails { get; set; }

    /// <summary>
    /// Gets or sets the request payload (JSON, for diagnostics)
    /// </summary>
    public string RequestJson { get; set; }

    /// <summary>
    /// Gets or sets the response payload (JSON, for diagnostics)
    /// </summary>
    public string ResponseJson { get; set; }

    /// <summary>
    /// Gets or sets the log type associated with the failure
    /// </summary>
    public LexwareLogType FailedStep { get; set; } = LexwareLogType.OrderUpload;

    /// <summary>
    /// Gets or sets a value indicating whether the attempt is retryable
    /// </summary>
    public bool Retryable { get; set; } = true;

    /// <summary>
    /// Gets or sets the SKU of the failed position (when known)
    /// </summary>
    public string Sku { get; set; }

    /// <summary>
    /// Gets or sets warning messages
    /// </summary>
    public string Warnings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the whole run should be stopped
    /// </summary>
    public bool StopRun { get; set; }
}
