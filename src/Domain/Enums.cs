namespace MelveVo.Plugin.Misc.LexwareOffice.Domain;

/// <summary>
/// Represents the Lexware document an order is exported as
/// </summary>
public enum DocumentType
{
    /// <summary>
    /// An invoice that Lexware Office generates
    /// </summary>
    Invoice = 0,

    /// <summary>
    /// A bookkeeping voucher with the order document attached
    /// </summary>
    SalesVoucher = 10
}

/// <summary>
/// Represents the order event that makes an order ready for export
/// </summary>
public enum ExportTrigger
{
    /// <summary>
    /// The order was placed
    /// </summary>
    OrderPlaced = 0,

    /// <summary>
    /// The order was paid
    /// </summary>
    OrderPaid = 10,

    /// <summary>
    /// The order was shipped
    /// </summary>
    OrderShipped = 20,

    /// <summary>
    /// The order was completed
    /// </summary>
    OrderCompleted = 30,

    /// <summary>
    /// The export is started by an event
    /// </summary>
    EventTriggered = 40
}

/// <summary>
/// Represents the date a document is dated with
/// </summary>
public enum InvoiceDateSource
{
    /// <summary>
    /// The date of the export
    /// </summary>
    ExportDate = 0,

    /// <summary>
    /// The date the order was placed
    /// </summary>
    OrderCreated = 10,

    /// <summary>
    /// The date the order was paid
    /// </summary>
    OrderPaid = 20
}

/// <summary>
/// Represents the date used as the shipping date of a document
/// </summary>
public enum ShippingDateSource
{
    /// <summary>
    /// The date of the first shipment
    /// </summary>
    ShippedDate = 0,

    /// <summary>
    /// The date the order was placed
    /// </summary>
    OrderDate = 10
}

/// <summary>
/// Represents what the shop sells
/// </summary>
public enum SalesType
{
    /// <summary>
    /// Goods
    /// </summary>
    Goods = 0,

    /// <summary>
    /// Services
    /// </summary>
    Services = 10
}

/// <summary>
/// Represents how the domestic tax type is chosen
/// </summary>
public enum TaxMode
{
    /// <summary>
    /// Follows the tax display type of the customer
    /// </summary>
    Auto = 0,

    /// <summary>
    /// Net prices
    /// </summary>
    Net = 10,

    /// <summary>
    /// Gross prices
    /// </summary>
    Gross = 20
}

/// <summary>
/// Represents the language of the documents
/// </summary>
public enum DocumentLanguage
{
    /// <summary>
    /// German
    /// </summary>
    German = 0,

    /// <summary>
    /// English
    /// </summary>
    English = 10,

    /// <summary>
    /// The language of the customer
    /// </summary>
    CustomerLanguage = 20
}

/// <summary>
/// Represents how orders are assigned to Lexware contacts
/// </summary>
public enum ContactMode
{
    /// <summary>
    /// All orders are booked on the collective contact
    /// </summary>
    CollectiveContact = 0,

    /// <summary>
    /// Each customer gets an own contact
    /// </summary>
    PerCustomer = 10
}

/// <summary>
/// Represents how order lines are linked to Lexware articles
/// </summary>
public enum ItemSyncMode
{
    /// <summary>
    /// Lines are not linked
    /// </summary>
    Disabled = 0,

    /// <summary>
    /// Lines are linked to existing articles only
    /// </summary>
    CustomLines = 10,

    /// <summary>
    /// Lines are linked, missing articles are created
    /// </summary>
    MatchAndCreate = 20
}

/// <summary>
/// Represents the product value that identifies a Lexware article
/// </summary>
public enum ProductKey
{
    /// <summary>
    /// SKU
    /// </summary>
    Sku = 0,

    /// <summary>
    /// GTIN
    /// </summary>
    Gtin = 10,

    /// <summary>
    /// Product identifier
    /// </summary>
    Id = 20,

    /// <summary>
    /// Manufacturer part number
    /// </summary>
    ManufacturerPartNumber = 30
}

/// <summary>
/// Represents which entries the plugin log keeps
/// </summary>
public enum IntegrationLogMode
{
    /// <summary>
    /// All entries
    /// </summary>
    All = 0
}

/// <summary>
/// Represents the customer type a tax mapping applies to
/// </summary>
public enum CustomerType
{
    /// <summary>
    /// Any customer
    /// </summary>
    Any = 0,

    /// <summary>
    /// A business customer (with VAT number)
    /// </summary>
    Business = 10,

    /// <summary>
    /// A private customer
    /// </summary>
    Private = 20
}

/// <summary>
/// Represents the upload status of an order
/// </summary>
public enum LexwareSyncStatus
{
    /// <summary>
    /// Waiting for upload
    /// </summary>
    Pending = 0,

    /// <summary>
    /// Uploaded
    /// </summary>
    Uploaded = 10,

    /// <summary>
    /// The upload failed
    /// </summary>
    Failed = 20,

    /// <summary>
    /// Skipped
    /// </summary>
    Skipped = 30,

    /// <summary>
    /// Voided
    /// </summary>
    Voided = 40,

    /// <summary>
    /// Given up after the last attempt
    /// </summary>
    Abandoned = 50
}

/// <summary>
/// Represents the status of the document of an order
/// </summary>
public enum LexwareDocumentStatus
{
    /// <summary>
    /// No document
    /// </summary>
    None = 0,

    /// <summary>
    /// No document is sent for the order
    /// </summary>
    NotApplicable = 10,

    /// <summary>
    /// Waiting
    /// </summary>
    Pending = 20,

    /// <summary>
    /// Waiting for the order
    /// </summary>
    PendingOrder = 30,

    /// <summary>
    /// The document is a draft
    /// </summary>
    Draft = 40,

    /// <summary>
    /// Sent
    /// </summary>
    Sent = 50,

    /// <summary>
    /// Failed
    /// </summary>
    Failed = 60,

    /// <summary>
    /// Skipped
    /// </summary>
    Skipped = 70,

    /// <summary>
    /// Given up after the last attempt
    /// </summary>
    Abandoned = 80,

    /// <summary>
    /// Needs attention
    /// </summary>
    Caution = 90
}

/// <summary>
/// Represents the payment status of a Lexware document
/// </summary>
public enum LexwarePaymentStatus
{
    /// <summary>
    /// Unknown
    /// </summary>
    None = 0,

    /// <summary>
    /// Open
    /// </summary>
    Open = 10,

    /// <summary>
    /// Paid
    /// </summary>
    Paid = 20,

    /// <summary>
    /// Voided
    /// </summary>
    Voided = 30
}

/// <summary>
/// Represents what started an upload
/// </summary>
public enum UploadSource
{
    /// <summary>
    /// The scheduled task
    /// </summary>
    Scheduled = 0,

    /// <summary>
    /// A manual upload
    /// </summary>
    Manual = 10,

    /// <summary>
    /// An order event
    /// </summary>
    Event = 20,

    /// <summary>
    /// A bulk upload
    /// </summary>
    Bulk = 30
}

/// <summary>
/// Represents the type of a refund
/// </summary>
public enum LexwareRefundType
{
    /// <summary>
    /// Full refund
    /// </summary>
    Full = 0,

    /// <summary>
    /// Partial refund
    /// </summary>
    Partial = 10,

    /// <summary>
    /// Voided order
    /// </summary>
    Void = 20
}

/// <summary>
/// Represents the status of a refund
/// </summary>
public enum LexwareRefundStatus
{
    /// <summary>
    /// Waiting for upload
    /// </summary>
    Pending = 0,

    /// <summary>
    /// The credit note was created
    /// </summary>
    Created = 10,

    /// <summary>
    /// Failed
    /// </summary>
    Failed = 20,

    /// <summary>
    /// Skipped
    /// </summary>
    Skipped = 30,

    /// <summary>
    /// Given up after the last attempt
    /// </summary>
    Abandoned = 40
}

/// <summary>
/// Represents the area of a log entry
/// </summary>
public enum LexwareLogType
{
    /// <summary>
    /// Order upload
    /// </summary>
    OrderUpload = 0,

    /// <summary>
    /// Connection
    /// </summary>
    Connection = 10,

    /// <summary>
    /// Contact
    /// </summary>
    Contact = 20,

    /// <summary>
    /// Article
    /// </summary>
    Item = 30,

    /// <summary>
    /// Tax
    /// </summary>
    Tax = 40,

    /// <summary>
    /// Document
    /// </summary>
    Document = 50,

    /// <summary>
    /// Credit note
    /// </summary>
    CreditNote = 60,

    /// <summary>
    /// Refund
    /// </summary>
    Refund = 70,

    /// <summary>
    /// Payment status
    /// </summary>
    PaymentStatus = 80,

    /// <summary>
    /// Webhook (status update from Lexware Office)
    /// </summary>
    Webhook = 90,

    /// <summary>
    /// Information
    /// </summary>
    Info = 100,

    /// <summary>
    /// Error
    /// </summary>
    Error = 110
}

/// <summary>
/// Represents the level of a log entry
/// </summary>
public enum LexwareLogLevel
{
    /// <summary>
    /// Debug
    /// </summary>
    Debug = 0,

    /// <summary>
    /// Verbose
    /// </summary>
    Verbose = 10,

    /// <summary>
    /// Info
    /// </summary>
    Info = 20,

    /// <summary>
    /// Information
    /// </summary>
    Information = 30,

    /// <summary>
    /// Success
    /// </summary>
    Success = 40,

    /// <summary>
    /// Warning
    /// </summary>
    Warning = 50,

    /// <summary>
    /// Error
    /// </summary>
    Error = 60
}
