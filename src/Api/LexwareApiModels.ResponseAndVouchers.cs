using System;
using System.Collections.Generic;
using System.Text;

namespace MelveVo.Plugin.Misc.LexwareOffice.Api;

/// <summary>
/// Represents the result of a request to the Lexware Office API
/// </summary>
/// <typeparam name="T">Type of the response data</typeparam>
public class LexwareResponse<T>
{
    #region Properties

    /// <summary>
    /// Gets or sets the HTTP method of the request
    /// </summary>
    public string Method { get; set; }

    /// <summary>
    /// Gets or sets the URL of the request
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// Gets or sets the request body (JSON)
    /// </summary>
    public string RequestBody { get; set; }

    /// <summary>
    /// Gets or sets the HTTP status code (0 when there was no HTTP answer)
    /// </summary>
    public int StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the response body
    /// </summary>
    public string Body { get; set; }

    /// <summary>
    /// Gets or sets the deserialized response data
    /// </summary>
    public T Data { get; set; }

    /// <summary>
    /// Gets or sets the duration of the request in milliseconds
    /// </summary>
    public int DurationMs { get; set; }

    /// <summary>
    /// Gets or sets the error message
    /// </summary>
    public string Error { get; set; }

    /// <summary>
    /// Gets or sets the error code of the API (i18n key of the first issue)
    /// </summary>
    public string ErrorCode { get; set; }

    /// <summary>
    /// Gets or sets the time (UTC) from which the request may be sent again after the rate limit was reached
    /// </summary>
    public DateTime? RetryAtUtc { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the request succeeded
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the API rejected the request as invalid
    /// </summary>
    public bool IsValidationError { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the API key is missing, invalid or not authorized
    /// </summary>
    public bool IsAuthorizationError { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the resource was not found
    /// </summary>
    public bool IsNotFound { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the request conflicts with the current state of the resource
    /// </summary>
    public bool IsConflict { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the API may have processed the request despite the error
    /// </summary>
    public bool IsUncertain { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the request timed out
    /// </summary>
    public bool IsTimeout { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the rate limit was reached
    /// </summary>
    public bool IsRateLimited { get; set; }

    /// <summary>
    /// Gets a value indicating whether the request failed because Lexware Office could not be reached
    /// (no HTTP answer, timeout, rate limit or server error), so the run has to be postponed
    /// </summary>
    public bool IsConnectionProblem => !IsSuccess && (StatusCode == 0 || StatusCode >= 500 || IsTimeout || IsRateLimited);

    #endregion

    #region Methods

    /// <summary>
    /// Formats the request and the response for the log
    /// </summary>
    /// <returns>Log details</returns>
    public string FormatDetails()
    {
        var details = new StringBuilder();
        details.AppendLine($"{Method} {Url}");
        details.AppendLine($"Status: {StatusCode} | {DurationMs} ms");

        if (!string.IsNullOrEmpty(Error))
            details.AppendLine("Error: " + Error + (string.IsNullOrEmpty(ErrorCode) ? string.Empty : $" ({ErrorCode})"));

        if (!string.IsNullOrEmpty(RequestBody))
            details.AppendLine("Request: " + RequestBody);

        if (!string.IsNullOrEmpty(Body))
            details.AppendLine("Response: " + Body);

        return details.ToString().TrimEnd();
    }

    #endregion
}

/// <summary>
/// Represents a bookkeeping voucher (sales voucher without a generated document)
/// </summary>
public class LexwareBookkeepingVoucher
{
    public string Id { get; set; }

    public string Type { get; set; }

    public string VoucherStatus { get; set; }

    public string VoucherNumber { get; set; }

    public string VoucherDate { get; set; }

    public string ShippingDate { get; set; }

    public string DueDate { get; set; }

    public decimal? TotalGrossAmount { get; set; }

    public decimal? TotalTaxAmount { get; set; }

    public string TaxType { get; set; }

    public bool? UseCollectiveContact { get; set; }

    public string ContactId { get; set; }

    public string ContactName { get; set; }

    public string Remark { get; set; }

    public List<LexwareVoucherItem> VoucherItems { get; set; }
}

public class LexwareVoucherItem
{
    public decimal Amount { get; set; }

    public decimal TaxAmount { get; set; }

    public decimal TaxRatePercent { get; set; }

    public string CategoryId { get; set; }
}

public class LexwareTaxConditions
{
    public string TaxType { get; set; }

    public string TaxSubType { get; set; }

    public string TaxTypeNote { get; set; }
}

public class LexwarePaymentConditions
{
    public string PaymentTermLabel { get; set; }

    public int? PaymentTermDuration { get; set; }
}

public class LexwareShippingConditions
{
    public string ShippingDate { get; set; }

    public string ShippingType { get; set; }
}

public class LexwareRelatedVoucher
{
    public string Id { get; set; }

    public string VoucherType { get; set; }
}

/// <summary>
/// Represents an entry of the voucher list
/// </summary>
public class LexwareVoucherListItem
{
    public string Id { get; set; }

    public string VoucherNumber { get; set; }

    public string VoucherStatus { get; set; }

    public DateTime? VoucherDate { get; set; }

    public string UpdatedDate { get; set; }

    public decimal? TotalAmount { get; set; }
}

/// <summary>
/// Represents the payment information of a voucher
/// </summary>
public class LexwarePayment
{
    public string PaidDate { get; set; }

    public List<LexwarePaymentItem> PaymentItems { get; set; }
}

public class LexwarePaymentItem
{
    public string PaymentItemType { get; set; }
}

/// <summary>
/// Represents a file uploaded to a voucher
/// </summary>
public class LexwareFileUpload
{
    public string Id { get; set; }
}
