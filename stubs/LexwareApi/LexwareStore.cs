// Stand-in for the Lexware Office public REST API: the in-memory data (contacts, articles, invoices, credit notes, bookkeeping vouchers) and its rules.

using System.Globalization;
using System.Text.Json.Serialization;
using static MelveVo.Plugin.Misc.LexwareOffice.Domain.LexwareCountryCodes;

namespace LexwareApi;

/// <summary>
/// Represents the outcome of a store operation: a value, or an HTTP status with an error message and violations
/// </summary>
public class StoreResult<T>
{
    public T Value { get; set; }

    public int Status { get; set; } = StatusCodes.Status200OK;

    public string Message { get; set; }

    public List<LexwareErrorDetail> Details { get; set; }

    public bool IsSuccess => Status < 300;

    public static StoreResult<T> Ok(T value, int status = StatusCodes.Status200OK) => new() { Value = value, Status = status };

    public static StoreResult<T> Fail(int status, string message, List<LexwareErrorDetail> details = null) => new() { Status = status, Message = message, Details = details };

    public static StoreResult<T> Invalid(List<LexwareErrorDetail> details) => Fail(StatusCodes.Status400BadRequest, "Validation failed for request.", details);
}

/// <summary>
/// Represents a stored invoice, credit note or bookkeeping voucher with what happened to it in the stand-in
/// </summary>
public class StoredDocument
{
    public const string InvoiceKind = "invoice";
    public const string CreditNoteKind = "creditnote";
    public const string VoucherKind = "voucher";

    public string Id { get; set; }

    public string Kind { get; set; }

    public SalesVoucher SalesVoucher { get; set; }

    public BookkeepingVoucher BookkeepingVoucher { get; set; }

    public List<PaymentItem> PaymentItems { get; set; } = new();

    public string PaidDate { get; set; }

    public List<StoredFile> UploadedFiles { get; set; } = new();

    [JsonIgnore]
    public long Sequence { get; set; }

    [JsonIgnore]
    public string VoucherType => Kind == VoucherKind ? BookkeepingVoucher.Type : Kind;

    [JsonIgnore]
    public IStoredVoucher Voucher => (IStoredVoucher)SalesVoucher ?? BookkeepingVoucher;

    [JsonIgnore]
    public string Status
    {
        get => Voucher.VoucherStatus;
        set => Voucher.VoucherStatus = value;
    }

    [JsonIgnore]
    public string VoucherNumber => Voucher.VoucherNumber;

    [JsonIgnore]
    public string VoucherDate => Voucher.VoucherDate;

    [JsonIgnore]
    public decimal Total => (SalesVoucher != null ? SalesVoucher.TotalPrice?.TotalGrossAmount : BookkeepingVoucher.TotalGrossAmount) ?? 0;

    [JsonIgnore]
    public decimal OpenAmount => Status is VoucherStatuses.Paid or VoucherStatuses.Voided ? 0 : Total - PaymentItems.Sum(item => item.Amount);

    /// <summary>
    /// Marks a change: new updated date and version
    /// </summary>
    public void Touch()
    {
        Voucher.UpdatedDate = Clock.Format(Clock.Now());
        Voucher.Version = (Voucher.Version ?? 0) + 1;
    }
}

/// <summary>
/// Represents a file uploaded to a bookkeeping voucher
/// </summary>
public class StoredFile
{
    public string Id { get; set; }

    public string FileName { get; set; }

    public string ContentType { get; set; }

    public long Size { get; set; }

    public string CreatedDate { get; set; }

    [JsonIgnore]
    public byte[] Content { get; set; }
}

/// <summary>
/// Dates as the API writes them (German time with offset)
/// </summary>
public static class Clock
{
    private static readonly TimeZoneInfo _germanTimeZone = GetGermanTimeZone();

    private static TimeZoneInfo GetGermanTimeZone()
    {
        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
        }
        catch
        {
            // On a host without the Europe/Berlin zone, every date is written with a +00:00
            // offset, unlike the Lexware Office API, whose dates carry the German offset (+01:00
            // or +02:00).
            return TimeZoneInfo.Utc;
        }
    }

    public static DateTimeOffset Now() => TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, _germanTimeZone);

    public static DateTimeOffset StartOfDay(DateOnly date)
    {
        var local = date.ToDateTime(TimeOnly.MinValue);

        return new DateTimeOffset(local, _germanTimeZone.GetUtcOffset(local));
    }

    public static string Format(DateTimeOffset date) => date.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);

    public static string FormatDate(DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads the date part of an API date ("yyyy-MM-dd" or "yyyy-MM-ddTHH:mm:ss.fff+01:00")
    /// </summary>
    public static bool TryParseDate(string value, out DateOnly date)
    {
        date = default;

        if (string.IsNullOrWhiteSpace(value) || value.Length < 10)
            return false;

        if (value.Length > 10 && !DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out _))
            return false;

        return DateOnly.TryParseExact(value[..10], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }
}

/// <summary>
/// Represents the in-memory data of the stand-in
/// </summary>
public class LexwareStore
{
    #region Fields

    private readonly object _sync = new();
    private readonly List<Contact> _contacts = new();
    private readonly List<Article> _articles = new();
    private readonly List<StoredDocument> _documents = new();
    private readonly string _connectionId = Guid.NewGuid().ToString();
    private readonly string _startedDate = Clock.Format(Clock.Now());
    private int _lastInvoiceNumber;
    private int _lastCreditNoteNumber;
    private int _lastCustomerNumber = 10000;
    private int _lastVendorNumber = 70000;
    private long _lastSequence;

    #endregion

    #region Ctor

    public LexwareStore(StandInOptions options)
    {
        Options = options;
    }

    #endregion

    #region Utilities

    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    private static decimal Round4(decimal value) => Math.Round(value, 4, MidpointRounding.AwayFromZero);

    private static void Require(List<LexwareErrorDetail> errors, bool condition, string field, string violation, string message)
    {
        if (!condition)
            errors.Add(new LexwareErrorDetail { Field = field, Violation = violation, Message = message });
    }

    private static bool IsTaxed(string taxType) =>
        string.Equals(taxType, TaxTypes.Net, StringComparison.InvariantCultureIgnoreCase) ||
        string.Equals(taxType, BrandTokens.TaxTypeGross, StringComparison.InvariantCultureIgnoreCase);

    private static IEnumerable<string> GetEmails(Contact contact)
    {
        var emails = contact.EmailAddresses;
        var lists = new[] { emails?.Business, emails?.Office, emails?.Private, emails?.Other };

        return lists.Where(list => list != null).SelectMany(list => list)
            .Concat(contact.Company?.ContactPersons?.Select(person => person.EmailAddress) ?? Enumerable.Empty<string>())
            .Where(email => !string.IsNullOrWhiteSpace(email));
    }

    /// <summary>
    /// Sets the id, organization, dates and first version of a new resource; gets the date
    /// </summary>
    private string Stamp(IStored resource)
    {
        var now = Clock.Format(Clock.Now());

        resource.Id = Guid.NewGuid().ToString();
        resource.OrganizationId = Options.OrganizationId;
        resource.CreatedDate = now;
        resource.UpdatedDate = now;
        resource.Version = 1;

        return now;
    }

    private StoredDocument Find(string id, params string[] kinds)
    {
        return _documents.FirstOrDefault(document => string.Equals(document.Id, id, StringComparison.InvariantCultureIgnoreCase)
                                                     && (kinds.Length == 0 || kinds.Contains(document.Kind)));
    }

    /// <summary>
    /// Finds an open invoice or bookkeeping voucher; otherwise the failure (404, or 409: only an open voucher <paramref name="action"/>)
    /// </summary>
    private StoreResult<T> FindOpen<T>(string id, string kind, string action, out StoredDocument document)
    {
        document = Find(id, kind);
        if (document == null)
            return StoreResult<T>.Fail(StatusCodes.Status404NotFound, $"Voucher {id} not found.");

        return document.Status == VoucherStatuses.Open ? null
            : StoreResult<T>.Fail(StatusCodes.Status409Conflict, $"Voucher {id} is {document.Status}; only an open voucher {action}.");
    }

    /// <summary>
    /// Gets one page of a list
    /// </summary>
    public static LexwarePage<T> ToPage<T>(IReadOnlyList<T> all, int page, int size)
    {
        var totalPages = all.Count == 0 ? 0 : (all.Count + size - 1) / size;
        var content = all.Skip(page * size).Take(size).ToList();

        return new LexwarePage<T>
        {
            Content = content,
            First = page == 0,
            Last = page >= totalPages - 1,
            TotalPages = totalPages,
            TotalElements = all.Count,
            NumberOfElements = content.Count,
            Size = size,
            Number = page
        };
    }

    /// <summary>
    /// Computes the unit prices, line amounts, tax amounts and total price of a sales voucher from its line items
    /// (net or gross per taxConditions.taxType; any other tax type is free of VAT)
    /// </summary>
    private static void ComputeTotals(SalesVoucher voucher)
    {
        var taxType = voucher.TaxConditions?.TaxType;
        var gross = string.Equals(taxType, BrandTokens.TaxTypeGross, StringComparison.InvariantCultureIgnoreCase);
        var taxed = IsTaxed(taxType);
        var currency = voucher.TotalPrice?.Currency ?? BrandTokens.Currency;
        var totalDiscount = voucher.TotalPrice?.TotalDiscountPercentage ?? 0;
        var lineSums = new Dictionary<decimal, decimal>();

        foreach (var line in voucher.LineItems.Where(line => line.UnitPrice != null))
        {
            var price = line.UnitPrice;
            var rate = price.TaxRatePercentage ?? 0;
            var factor = taxed ? 1 + rate / 100 : 1;

            price.Currency ??= currency;
            price.TaxRatePercentage = rate;
            if (gross)
                price.NetAmount = Round4((price.GrossAmount ?? 0) / factor);
            else
            {
                price.NetAmount ??= Round4((price.GrossAmount ?? 0) / factor);
                price.GrossAmount = Round4(price.NetAmount.Value * factor);
            }

            var quantity = line.Quantity ?? 1;
            var discount = 1 - (line.DiscountPercentage ?? 0) / 100;
            var amount = Round2((gross ? price.GrossAmount.Value : price.NetAmount.Value) * quantity * discount);

            line.Quantity = quantity;
            line.LineItemAmount = amount;
            lineSums[rate] = (lineSums.TryGetValue(rate, out var sum) ? sum : 0) + amount;
        }

        var taxAmounts = new List<LexwareTaxAmount>();
        var discountAbsolute = 0m;
        foreach (var (rate, sum) in lineSums.OrderByDescending(pair => pair.Key))
        {
            var discounted = Round2(sum * (1 - totalDiscount / 100));
            discountAbsolute += sum - discounted;

            decimal net, tax;
            if (!taxed)
            {
                net = discounted;
                tax = 0;
            }
            else if (gross)
            {
                net = Round2(discounted * 100 / (100 + rate));
                tax = discounted - net;
            }
            else
            {
                net = discounted;
                tax = Round2(net * rate / 100);
            }

            taxAmounts.Add(new LexwareTaxAmount { TaxRatePercentage = rate, NetAmount = net, TaxAmount = tax });
        }

        voucher.TaxAmounts = taxAmounts;
        voucher.TotalPrice = new LexwareTotalPrice
        {
            Currency = currency,
            TotalNetAmount = taxAmounts.Sum(group => group.NetAmount),
            TotalTaxAmount = taxAmounts.Sum(group => group.TaxAmount),
            TotalGrossAmount = taxAmounts.Sum(group => group.NetAmount + group.TaxAmount),
            TotalDiscountAbsolute = discountAbsolute == 0 ? null : discountAbsolute,
            TotalDiscountPercentage = voucher.TotalPrice?.TotalDiscountPercentage
        };
    }

    /// <summary>
    /// Validates the fields a sales voucher needs
    /// </summary>
    private List<LexwareErrorDetail> ValidateSalesVoucher(SalesVoucher voucher)
    {
        var errors = new List<LexwareErrorDetail>();

        Require(errors, Clock.TryParseDate(voucher.VoucherDate, out _), "voucherDate", "NOTNULL", "voucherDate must be a date (yyyy-MM-ddTHH:mm:ss.SSSXXX).");
        Require(errors, voucher.Address != null, "address", "NOTNULL", "address must not be null.");
        if (voucher.Address != null)
        {
            if (!string.IsNullOrWhiteSpace(voucher.Address.ContactId))
            {
                Require(errors, _contacts.Any(contact => contact.Id == voucher.Address.ContactId),
                    "address.contactId", "NOT_FOUND", $"Contact {voucher.Address.ContactId} does not exist.");
            }
            else
            {
                Require(errors, !string.IsNullOrWhiteSpace(voucher.Address.Name), "address.name", "NOTNULL", "address.name must not be empty without a contactId.");
                Require(errors, !string.IsNullOrWhiteSpace(voucher.Address.CountryCode), "address.countryCode", "NOTNULL", "address.countryCode must not be empty without a contactId.");
            }
        }

        Require(errors, voucher.LineItems?.Any() == true, "lineItems", "NOTEMPTY", "lineItems must not be empty.");
        var gross = string.Equals(voucher.TaxConditions?.TaxType, BrandTokens.TaxTypeGross, StringComparison.InvariantCultureIgnoreCase);
        for (var index = 0; index < (voucher.LineItems?.Count ?? 0); index++)
        {
            var line = voucher.LineItems[index];
            var field = $"lineItems[{index}]";

            Require(errors, line != null, field, "NOTNULL", $"{field} must not be null.");
            if (line == null)
                continue;

            Require(errors, !string.IsNullOrWhiteSpace(line.Type), field + ".type", "NOTNULL", $"{field}.type must not be empty.");
            Require(errors, !string.IsNullOrWhiteSpace(line.Name), field + ".name", "NOTNULL", $"{field}.name must not be empty.");
            if (!string.IsNullOrWhiteSpace(line.Id))
            {
                Require(errors, _articles.Any(article => article.Id == line.Id), field + ".id", "NOT_FOUND", $"Article {line.Id} does not exist.");
            }

            if (line.UnitPrice != null)
            {
                Require(errors, gross ? line.UnitPrice.GrossAmount != null : line.UnitPrice.NetAmount != null || line.UnitPrice.GrossAmount != null,
                    field + ".unitPrice." + (gross ? "grossAmount" : "netAmount"), "NOTNULL", $"{field}.unitPrice needs an amount for the tax type.");
                Require(errors, line.Quantity is null or > 0, field + ".quantity", "POSITIVE", $"{field}.quantity must be positive.");
            }
        }

        Require(errors, !string.IsNullOrWhiteSpace(voucher.TaxConditions?.TaxType), "taxConditions.taxType", "NOTNULL", "taxConditions.taxType must not be empty.");

        return errors;
    }

    /// <summary>
    /// Fills the fields the API sets on a new sales voucher
    /// </summary>
    private StoredDocument AddSalesVoucher(SalesVoucher voucher, string kind, bool finalize)
    {
        Stamp(voucher);
        voucher.Archived = false;
        voucher.Language ??= "de";
        voucher.VoucherStatus = finalize ? VoucherStatuses.Open : LexwareVoucherStatuses.Draft;
        voucher.VoucherNumber = finalize ? NextNumber(kind) : null;
        voucher.RelatedVouchers = new List<RelatedVoucher>();
        voucher.Files = null;
        voucher.DueDate = GetDueDate(voucher.VoucherDate, voucher.PaymentConditions?.PaymentTermDuration);

        //an address given by its contact takes the contact's name and first billing address where the voucher has none
        if (voucher.Address?.ContactId is { Length: > 0 } contactId)
        {
            var contact = _contacts.First(item => item.Id == contactId);
            var billing = contact.Addresses?.Billing?.FirstOrDefault();
            var address = voucher.Address;

            if (string.IsNullOrWhiteSpace(address.Name))
                address.Name = GetContactName(contact);

            if (billing != null && string.IsNullOrWhiteSpace(address.Street) && string.IsNullOrWhiteSpace(address.City))
            {
                address.Supplement ??= billing.Supplement;
                address.Street = billing.Street;
                address.Zip ??= billing.Zip;
                address.City = billing.City;
                address.CountryCode ??= billing.CountryCode;
            }
        }

        ComputeTotals(voucher);

        var document = new StoredDocument { Id = voucher.Id, Kind = kind, SalesVoucher = voucher, Sequence = ++_lastSequence };
        _documents.Add(document);

        return document;
    }

    private string NextNumber(string kind) => kind == StoredDocument.CreditNoteKind
        ? $"GS{++_lastCreditNoteNumber:D4}"
        : $"RE{++_lastInvoiceNumber:D4}";

    private static string GetDueDate(string voucherDate, int? days)
    {
        if (!DateTimeOffset.TryParse(voucherDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date))
            return null;

        var due = date.AddDays(days ?? 0);

        return voucherDate.Length > 10 ? Clock.Format(due) : due.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private static string GetContactName(Contact contact) =>
        contact?.Company?.Name ?? string.Join(" ", new[] { contact?.Person?.FirstName, contact?.Person?.LastName }.Where(part => !string.IsNullOrWhiteSpace(part)));

    private LexwareCreatedResource ToCreated(string baseUrl, string path, string id, string createdDate, string updatedDate, int? version) => new()
    {
        Id = id,
        ResourceUri = baseUrl + path + id,
        CreatedDate = createdDate,
        UpdatedDate = updatedDate,
        Version = version
    };

    private VoucherListItem ToListItem(StoredDocument document)
    {
        var sales = document.SalesVoucher;
        var voucher = document.BookkeepingVoucher;
        var contactId = sales?.Address?.ContactId ?? voucher?.ContactId;

        return new VoucherListItem
        {
            Id = document.Id,
            VoucherType = document.VoucherType,
            VoucherStatus = document.Status,
            VoucherNumber = document.VoucherNumber,
            VoucherDate = document.VoucherDate,
            CreatedDate = document.Voucher.CreatedDate,
            UpdatedDate = document.Voucher.UpdatedDate,
            DueDate = sales?.DueDate ?? voucher.DueDate,
            ContactId = contactId,
            ContactName = sales?.Address?.Name ?? voucher.ContactName,
            TotalAmount = document.Total,
            OpenAmount = document.OpenAmount,
            Currency = sales?.TotalPrice?.Currency ?? BrandTokens.Currency,
            Archived = false
        };
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the options
    /// </summary>
    public StandInOptions Options { get; }

    /// <summary>
    /// Gets the countries of the taxonomy
    /// </summary>
    public static IReadOnlyList<LexwareCountry> Countries { get; } = new List<LexwareCountry>
    {
        new() { CountryCode = "DE", CountryNameEn = "Germany", CountryNameDe = "Deutschland", TaxClassification = Klassifizierungen.Inland },
        new() { CountryCode = "AT", CountryNameEn = "Austria", CountryNameDe = "Österreich", TaxClassification = Klassifizierungen.EuInnergemeinschaftlich },
        new() { CountryCode = "FR", CountryNameEn = "France", CountryNameDe = "Frankreich", TaxClassification = Klassifizierungen.EuInnergemeinschaftlich },
        new() { CountryCode = "NL", CountryNameEn = "Netherlands", CountryNameDe = "Niederlande", TaxClassification = Klassifizierungen.EuInnergemeinschaftlich },
        new() { CountryCode = "IT", CountryNameEn = "Italy", CountryNameDe = "Italien", TaxClassification = Klassifizierungen.EuInnergemeinschaftlich },
        new() { CountryCode = "CH", CountryNameEn = "Switzerland", CountryNameDe = "Schweiz", TaxClassification = Klassifizierungen.Drittlandgeschaeft },
        new() { CountryCode = "US", CountryNameEn = "United States", CountryNameDe = "Vereinigte Staaten", TaxClassification = Klassifizierungen.Drittlandgeschaeft },
        new() { CountryCode = "GB", CountryNameEn = "United Kingdom", CountryNameDe = "Vereinigtes Königreich", TaxClassification = Klassifizierungen.Drittlandgeschaeft }
    };

    /// <summary>
    /// Gets the print layouts
    /// </summary>
    public static IReadOnlyList<LexwarePrintLayout> PrintLayouts { get; } = new List<LexwarePrintLayout>
    {
        new() { Id = "8f3a2c61-0d4e-4b7a-9c15-3e6f1a2b7c01", Name = "Standard", Default = true },
        new() { Id = "8f3a2c61-0d4e-4b7a-9c15-3e6f1a2b7c02", Name = "Shop (ohne Logo)", Default = false }
    };

    /// <summary>
    /// Gets the posting categories (sales categories have the type "income")
    /// </summary>
    public static IReadOnlyList<LexwarePostingCategory> PostingCategories { get; } = new List<LexwarePostingCategory>
    {
        new() { Id = "c2f1a7e0-5b3d-4e8f-a1c6-7d9e0b4f2a01", Name = "Warenverkauf", Type = "income", GroupName = "Einnahmen", SplitAllowed = true },
        new() { Id = "c2f1a7e0-5b3d-4e8f-a1c6-7d9e0b4f2a02", Name = "Dienstleistung", Type = "income", GroupName = "Einnahmen", SplitAllowed = true },
        new() { Id = "c2f1a7e0-5b3d-4e8f-a1c6-7d9e0b4f2a03", Name = "Einnahmen (Versand)", Type = "income", GroupName = "Einnahmen", SplitAllowed = true },
        new() { Id = "c2f1a7e0-5b3d-4e8f-a1c6-7d9e0b4f2a04", Name = "Wareneinkauf", Type = "outgo", GroupName = "Ausgaben", SplitAllowed = true },
        new() { Id = "c2f1a7e0-5b3d-4e8f-a1c6-7d9e0b4f2a05", Name = "Bürobedarf", Type = "outgo", GroupName = "Ausgaben", SplitAllowed = true, ContactRequired = false }
    };

    #endregion

    #region Methods

    #region Profile

    /// <summary>
    /// Gets the profile of the organization
    /// </summary>
    public LexwareProfile GetProfile() => new()
    {
        OrganizationId = Options.OrganizationId,
        CompanyName = Options.CompanyName,
        Created = new LexwareProfileCreated
        {
            UserId = "0b7c9d2e-1f3a-4c5b-8d6e-9f0a1b2c3d4e",
            UserName = "Stand-in User",
            UserEmail = "standin@example.invalid",
            Date = _startedDate
        },
        ConnectionId = _connectionId,
        BusinessFeatures = Options.BusinessFeatures,
        SubscriptionStatus = "active",
        TaxType = Options.TaxType,
        SmallBusiness = Options.SmallBusiness,
        DistanceSalesPrinciple = string.IsNullOrEmpty(Options.DistanceSalesPrinciple) ? null : Options.DistanceSalesPrinciple
    };

    #endregion

    #region Contacts

    /// <summary>
    /// Creates a contact
    /// </summary>
    public StoreResult<LexwareCreatedResource> CreateContact(Contact contact, string baseUrl)
    {
        var errors = new List<LexwareErrorDetail>();
        Require(errors, contact.Roles?.Customer != null || contact.Roles?.Vendor != null, "roles", "NOTNULL", "roles must contain customer or vendor.");
        Require(errors, !string.IsNullOrWhiteSpace(contact.Company?.Name) || !string.IsNullOrWhiteSpace(contact.Person?.LastName),
            "company.name", "NOTNULL", "Either company.name or person.lastName must be given.");
        if (errors.Any())
            return StoreResult<LexwareCreatedResource>.Invalid(errors);

        lock (_sync)
        {
            contact.Id = Guid.NewGuid().ToString();
            contact.OrganizationId = Options.OrganizationId;
            contact.Version = 1;
            contact.Archived = false;

            if (contact.Roles.Customer != null)
                contact.Roles.Customer.Number = ++_lastCustomerNumber;

            if (contact.Roles.Vendor != null)
                contact.Roles.Vendor.Number = ++_lastVendorNumber;

            _contacts.Add(contact);

            return StoreResult<LexwareCreatedResource>.Ok(ToCreated(baseUrl, "contacts/", contact.Id, null, null, contact.Version), StatusCodes.Status201Created);
        }
    }

    /// <summary>
    /// Finds contacts by email address (EXACT: the whole address, case-insensitive; otherwise a part of it)
    /// </summary>
    public List<Contact> FindContacts(string email, bool exact)
    {
        lock (_sync)
        {
            if (string.IsNullOrWhiteSpace(email))
                return _contacts.ToList();

            //the client escapes the search value for the lucene syntax
            var value = email.Trim().Replace("\\\\", "\u0001").Replace("\\", string.Empty).Replace("\u0001", "\\");

            return _contacts.Where(contact => GetEmails(contact).Any(address => exact
                    ? string.Equals(address.Trim(), value, StringComparison.InvariantCultureIgnoreCase)
                    : address.Contains(value, StringComparison.InvariantCultureIgnoreCase)))
                .ToList();
        }
    }

    #endregion

    #region Articles

    /// <summary>
    /// Creates an article
    /// </summary>
    public StoreResult<LexwareCreatedResource> CreateArticle(Article article, string baseUrl)
    {
        var errors = new List<LexwareErrorDetail>();
        Require(errors, !string.IsNullOrWhiteSpace(article.Title), "title", "NOTNULL", "title must not be empty.");
        Require(errors, !string.IsNullOrWhiteSpace(article.Type), "type", "NOTNULL", "type must not be empty.");
        Require(errors, article.Price != null, "price", "NOTNULL", "price must not be null.");
        if (article.Price != null)
        {
            Require(errors, article.Price.NetPrice != null || article.Price.GrossPrice != null, "price.netPrice", "NOTNULL", "price needs netPrice or grossPrice.");
            Require(errors, article.Price.TaxRate != null, "price.taxRate", "NOTNULL", "price.taxRate must not be null.");
        }

        if (errors.Any())
            return StoreResult<LexwareCreatedResource>.Invalid(errors);

        lock (_sync)
        {
            var factor = 1 + article.Price.TaxRate.Value / 100;

            article.Price.NetPrice ??= Round4(article.Price.GrossPrice.Value / factor);
            article.Price.GrossPrice ??= Round4(article.Price.NetPrice.Value * factor);
            var now = Stamp(article);
            article.Archived = false;
            _articles.Add(article);

            return StoreResult<LexwareCreatedResource>.Ok(ToCreated(baseUrl, "articles/", article.Id, now, now, article.Version), StatusCodes.Status201Created);
        }
    }

    /// <summary>
    /// Finds articles by article number (whole number, case-insensitive)
    /// </summary>
    public List<Article> FindArticles(string articleNumber)
    {
        lock (_sync)
        {
            return _articles.Where(article => string.IsNullOrWhiteSpace(articleNumber)
                                              || string.Equals(article.ArticleNumber, articleNumber.Trim(), StringComparison.InvariantCultureIgnoreCase))
                .ToList();
        }
    }

    #endregion

    #region Invoices and credit notes

    /// <summary>
    /// Creates an invoice, as draft or finalized (open, with a number)
    /// </summary>
    public StoreResult<LexwareCreatedResource> CreateInvoice(SalesVoucher invoice, bool finalize, string baseUrl)
    {
        lock (_sync)
        {
            var errors = ValidateSalesVoucher(invoice);
            if (errors.Any())
                return StoreResult<LexwareCreatedResource>.Invalid(errors);

            var document = AddSalesVoucher(invoice, StoredDocument.InvoiceKind, finalize);

            return StoreResult<LexwareCreatedResource>.Ok(ToCreated(baseUrl, "invoices/", document.Id, invoice.CreatedDate, invoice.UpdatedDate, invoice.Version),
                StatusCodes.Status201Created);
        }
    }

    /// <summary>
    /// Creates a credit note; with a preceding invoice both are linked by their related vouchers
    /// </summary>
    public StoreResult<LexwareCreatedResource> CreateCreditNote(SalesVoucher creditNote, string precedingSalesVoucherId, bool finalize, string baseUrl)
    {
        lock (_sync)
        {
            var errors = ValidateSalesVoucher(creditNote);
            StoredDocument invoice = null;
            if (!string.IsNullOrWhiteSpace(precedingSalesVoucherId))
            {
                invoice = Find(precedingSalesVoucherId, StoredDocument.InvoiceKind);
                Require(errors, invoice != null, "precedingSalesVoucherId", "NOT_FOUND", $"Invoice {precedingSalesVoucherId} does not exist.");
                Require(errors, invoice == null || invoice.Status is VoucherStatuses.Open or VoucherStatuses.Paid, "precedingSalesVoucherId", "INVALID_STATUS",
                    $"A credit note can only follow an open or paid invoice, not one in status {invoice?.Status}.");
            }

            if (errors.Any())
                return StoreResult<LexwareCreatedResource>.Invalid(errors);

            var document = AddSalesVoucher(creditNote, StoredDocument.CreditNoteKind, finalize);
            if (invoice != null)
            {
                creditNote.RelatedVouchers.Add(new RelatedVoucher { Id = invoice.Id, VoucherNumber = invoice.VoucherNumber, VoucherType = StoredDocument.InvoiceKind });
                invoice.SalesVoucher.RelatedVouchers.Add(new RelatedVoucher { Id = creditNote.Id, VoucherNumber = creditNote.VoucherNumber, VoucherType = StoredDocument.CreditNoteKind });
                invoice.Touch();
            }

            return StoreResult<LexwareCreatedResource>.Ok(ToCreated(baseUrl, "credit-notes/", document.Id, creditNote.CreatedDate, creditNote.UpdatedDate, creditNote.Version),
                StatusCodes.Status201Created);
        }
    }

    /// <summary>
    /// Gets an invoice or a credit note
    /// </summary>
    public SalesVoucher GetSalesVoucher(string id, string kind)
    {
        lock (_sync)
            return Find(id, kind)?.SalesVoucher;
    }

    /// <summary>
    /// Gets the PDF file of an invoice or a credit note; a draft has none (409)
    /// </summary>
    public StoreResult<(byte[] Content, string FileName)> GetPdf(string id, string kind)
    {
        lock (_sync)
        {
            var file = GetDocumentFile(id, kind);
            if (!file.IsSuccess)
                return StoreResult<(byte[], string)>.Fail(file.Status, file.Message);

            var voucher = Find(id, kind).SalesVoucher;
            var title = kind == StoredDocument.CreditNoteKind ? "Gutschrift" : "Rechnung";
            var content = PdfWriter.Write(title, Options.CompanyName, voucher);

            return StoreResult<(byte[], string)>.Ok((content, $"{title}_{voucher.VoucherNumber}.pdf"));
        }
    }

    /// <summary>
    /// Renders the document file of an invoice or a credit note and gets its id; a draft has none (409)
    /// </summary>
    public StoreResult<DocumentFiles> GetDocumentFile(string id, string kind)
    {
        lock (_sync)
        {
            var document = Find(id, kind);
            if (document == null)
                return StoreResult<DocumentFiles>.Fail(StatusCodes.Status404NotFound, $"Resource {id} not found.");

            if (document.Status == LexwareVoucherStatuses.Draft)
                return StoreResult<DocumentFiles>.Fail(StatusCodes.Status409Conflict, "A draft has no document file; finalize it first.");

            document.SalesVoucher.Files ??= new DocumentFiles { DocumentFileId = Guid.NewGuid().ToString() };

            return StoreResult<DocumentFiles>.Ok(document.SalesVoucher.Files);
        }
    }

    #endregion

    #region Bookkeeping vouchers

    /// <summary>
    /// Creates a bookkeeping voucher (status open)
    /// </summary>
    public StoreResult<LexwareCreatedResource> CreateVoucher(BookkeepingVoucher voucher, string baseUrl)
    {
        lock (_sync)
        {
            var errors = new List<LexwareErrorDetail>();
            //the plug-in writes type and tax type from texts that are not part of its source: any value it sends is taken
            Require(errors, voucher.Type != null, "type", "NOTNULL", "type must not be null.");
            Require(errors, !string.IsNullOrWhiteSpace(voucher.VoucherNumber), "voucherNumber", "NOTNULL", "voucherNumber must not be empty.");
            Require(errors, Clock.TryParseDate(voucher.VoucherDate, out _), "voucherDate", "NOTNULL", "voucherDate must be a date (yyyy-MM-dd).");
            Require(errors, voucher.TaxType != null, "taxType", "NOTNULL", "taxType must not be null.");
            Require(errors, voucher.TotalGrossAmount != null, "totalGrossAmount", "NOTNULL", "totalGrossAmount must not be null.");
            Require(errors, voucher.TotalTaxAmount != null, "totalTaxAmount", "NOTNULL", "totalTaxAmount must not be null.");
            Require(errors, voucher.VoucherItems?.Any() == true, "voucherItems", "NOTEMPTY", "voucherItems must not be empty.");
            Require(errors, voucher.UseCollectiveContact == true || !string.IsNullOrWhiteSpace(voucher.ContactId), "contactId", "NOTNULL",
                "contactId must be given unless useCollectiveContact is true.");
            if (!string.IsNullOrWhiteSpace(voucher.ContactId))
                Require(errors, _contacts.Any(contact => contact.Id == voucher.ContactId), "contactId", "NOT_FOUND", $"Contact {voucher.ContactId} does not exist.");

            for (var index = 0; index < (voucher.VoucherItems?.Count ?? 0); index++)
            {
                var item = voucher.VoucherItems[index];
                Require(errors, item?.Amount != null, $"voucherItems[{index}].amount", "NOTNULL", $"voucherItems[{index}].amount must not be null.");
                Require(errors, item?.TaxRatePercent != null, $"voucherItems[{index}].taxRatePercent", "NOTNULL", $"voucherItems[{index}].taxRatePercent must not be null.");
            }

            if (!errors.Any())
            {
                var itemsGross = voucher.VoucherItems.Sum(item => item.Amount);
                var itemsTax = voucher.VoucherItems.Sum(item => item.TaxAmount);
                Require(errors, itemsGross == voucher.TotalGrossAmount, "totalGrossAmount", "SUM_MISMATCH",
                    $"totalGrossAmount {voucher.TotalGrossAmount} differs from the sum of the voucher items {itemsGross}.");
                Require(errors, itemsTax == voucher.TotalTaxAmount, "totalTaxAmount", "SUM_MISMATCH",
                    $"totalTaxAmount {voucher.TotalTaxAmount} differs from the sum of the voucher items {itemsTax}.");
            }

            if (errors.Any())
                return StoreResult<LexwareCreatedResource>.Invalid(errors);

            var now = Stamp(voucher);
            voucher.VoucherStatus = VoucherStatuses.Open;
            voucher.Files = new List<string>();
            if (!string.IsNullOrWhiteSpace(voucher.ContactId) && string.IsNullOrWhiteSpace(voucher.ContactName))
                voucher.ContactName = GetContactName(_contacts.First(contact => contact.Id == voucher.ContactId));

            _documents.Add(new StoredDocument { Id = voucher.Id, Kind = StoredDocument.VoucherKind, BookkeepingVoucher = voucher, Sequence = ++_lastSequence });

            return StoreResult<LexwareCreatedResource>.Ok(ToCreated(baseUrl, "vouchers/", voucher.Id, now, now, voucher.Version), StatusCodes.Status201Created);
        }
    }

    /// <summary>
    /// Gets a bookkeeping voucher
    /// </summary>
    public BookkeepingVoucher GetVoucher(string id)
    {
        lock (_sync)
            return Find(id, StoredDocument.VoucherKind)?.BookkeepingVoucher;
    }

    /// <summary>
    /// Attaches a file to a bookkeeping voucher
    /// </summary>
    public StoreResult<LexwareFileUpload> AddVoucherFile(string id, string fileName, string contentType, byte[] content)
    {
        lock (_sync)
        {
            var document = Find(id, StoredDocument.VoucherKind);
            if (document == null)
                return StoreResult<LexwareFileUpload>.Fail(StatusCodes.Status404NotFound, $"Resource {id} not found.");

            if (content.Length == 0)
                return StoreResult<LexwareFileUpload>.Invalid(new List<LexwareErrorDetail> { new() { Field = "file", Violation = "NOTEMPTY", Message = "The file is empty." } });

            var file = new StoredFile
            {
                Id = Guid.NewGuid().ToString(),
                FileName = fileName,
                ContentType = contentType,
                Size = content.Length,
                CreatedDate = Clock.Format(Clock.Now()),
                Content = content
            };

            document.UploadedFiles.Add(file);
            document.BookkeepingVoucher.Files.Add(file.Id);
            document.Touch();

            return StoreResult<LexwareFileUpload>.Ok(new LexwareFileUpload { Id = file.Id }, StatusCodes.Status202Accepted);
        }
    }

    #endregion

    #region Voucher list and payments

    /// <summary>
    /// Lists vouchers, oldest first
    /// </summary>
    /// <param name="voucherTypes">Allowed voucher types (empty: all)</param>
    /// <param name="voucherStatuses">Allowed states (empty: all)</param>
    /// <param name="dateFrom">First voucher date</param>
    /// <param name="dateTo">Last voucher date</param>
    /// <param name="voucherNumber">Voucher number</param>
    /// <param name="contactId">Contact id</param>
    public List<VoucherListItem> ListVouchers(ISet<string> voucherTypes, ISet<string> voucherStatuses, DateOnly? dateFrom, DateOnly? dateTo,
        string voucherNumber, string contactId)
    {
        lock (_sync)
        {
            return _documents
                .Where(document => !voucherTypes.Any() || voucherTypes.Any(type => VoucherListFilters.Kinds.TryGetValue(type, out var kind)
                    ? document.Kind == kind
                    : string.Equals(type, document.VoucherType, StringComparison.InvariantCultureIgnoreCase)))
                .Where(document => !voucherStatuses.Any() || voucherStatuses.Contains(VoucherListFilters.AnyStatus)
                                   || voucherStatuses.Any(status => string.Equals(VoucherListFilters.Statuses.GetValueOrDefault(status, status), document.Status,
                                       StringComparison.InvariantCultureIgnoreCase)))
                .Where(document => !Clock.TryParseDate(document.VoucherDate, out var date)
                                   || ((dateFrom == null || date >= dateFrom) && (dateTo == null || date <= dateTo)))
                .Where(document => string.IsNullOrEmpty(voucherNumber) || string.Equals(document.VoucherNumber, voucherNumber, StringComparison.InvariantCultureIgnoreCase))
                .Select(ToListItem)
                .Where(item => string.IsNullOrEmpty(contactId) || string.Equals(item.ContactId, contactId, StringComparison.InvariantCultureIgnoreCase))
                .OrderBy(item => item.VoucherDate?[..Math.Min(10, item.VoucherDate.Length)])
                .ThenBy(item => Find(item.Id).Sequence)
                .ToList();
        }
    }

    /// <summary>
    /// Gets the payments of any voucher
    /// </summary>
    public Payment GetPayment(string id)
    {
        lock (_sync)
        {
            var document = Find(id);
            if (document == null)
                return null;

            return new Payment
            {
                OpenAmount = document.OpenAmount,
                Currency = document.SalesVoucher?.TotalPrice?.Currency ?? BrandTokens.Currency,
                VoucherType = document.VoucherType,
                VoucherStatus = document.Status,
                PaidDate = document.PaidDate,
                PaymentItems = document.PaymentItems.ToList()
            };
        }
    }

    #endregion

    #region What a Lexware user does in the app

    /// <summary>
    /// Finalizes a draft invoice: status open and a number
    /// </summary>
    public StoreResult<SalesVoucher> FinalizeInvoice(string id)
    {
        lock (_sync)
        {
            var document = Find(id, StoredDocument.InvoiceKind);
            if (document == null)
                return StoreResult<SalesVoucher>.Fail(StatusCodes.Status404NotFound, $"Invoice {id} not found.");

            if (document.Status != LexwareVoucherStatuses.Draft)
                return StoreResult<SalesVoucher>.Fail(StatusCodes.Status409Conflict, $"Invoice {id} is {document.Status}, not a draft.");

            document.Status = VoucherStatuses.Open;
            document.SalesVoucher.VoucherNumber = NextNumber(document.Kind);
            document.Touch();

            return StoreResult<SalesVoucher>.Ok(document.SalesVoucher);
        }
    }

    /// <summary>
    /// Books a payment on an open invoice or bookkeeping voucher; paid in full, its status becomes paid
    /// </summary>
    public StoreResult<Payment> BookPayment(string id, string kind, PaymentRequest request)
    {
        lock (_sync)
        {
            if (FindOpen<Payment>(id, kind, "takes a payment", out var document) is { } failure)
                return failure;

            var open = document.OpenAmount;
            var amount = request?.Amount ?? open;
            var date = DateOnly.FromDateTime(Clock.Now().DateTime);
            var errors = new List<LexwareErrorDetail>();
            Require(errors, amount > 0 && amount <= open, "amount", "RANGE", $"amount must be above 0 and at most the open amount {open}.");
            Require(errors, string.IsNullOrWhiteSpace(request?.Date) || Clock.TryParseDate(request.Date, out date), "date", "INVALID", "date must be yyyy-MM-dd.");
            if (errors.Any())
                return StoreResult<Payment>.Invalid(errors);

            var postingDate = Clock.Format(Clock.StartOfDay(date));
            document.PaymentItems.Add(new PaymentItem
            {
                PaymentItemType = string.IsNullOrWhiteSpace(request?.PaymentItemType) ? LexwarePaymentItemTypes.ManualPayment : request.PaymentItemType.Trim(),
                PostingDate = postingDate,
                Amount = amount,
                Currency = document.SalesVoucher?.TotalPrice?.Currency ?? BrandTokens.Currency
            });

            if (document.OpenAmount <= 0)
            {
                document.Status = VoucherStatuses.Paid;
                document.PaidDate = postingDate;
            }

            document.Touch();

            return StoreResult<Payment>.Ok(GetPayment(id));
        }
    }

    /// <summary>
    /// Voids an open invoice or bookkeeping voucher
    /// </summary>
    public StoreResult<string> Void(string id, string kind)
    {
        lock (_sync)
        {
            if (FindOpen<string>(id, kind, "can be voided", out var document) is { } failure)
                return failure;

            document.Status = VoucherStatuses.Voided;
            document.Touch();

            return StoreResult<string>.Ok(document.Status);
        }
    }

    /// <summary>
    /// Gets everything the stand-in holds, for humans
    /// </summary>
    public object GetState()
    {
        lock (_sync)
        {
            return new
            {
                Options = new
                {
                    ApiKey = Options.ApiKey.Length > 4 ? "***" + Options.ApiKey[^4..] : "***",
                    Options.CompanyName,
                    Options.OrganizationId,
                    Options.TaxType,
                    Options.SmallBusiness,
                    Options.DistanceSalesPrinciple,
                    Options.BusinessFeatures
                },
                Counters = new
                {
                    LastInvoiceNumber = _lastInvoiceNumber,
                    LastCreditNoteNumber = _lastCreditNoteNumber,
                    LastCustomerNumber = _lastCustomerNumber,
                    LastVendorNumber = _lastVendorNumber
                },
                Contacts = _contacts.ToList(),
                Articles = _articles.ToList(),
                Invoices = _documents.Where(document => document.Kind == StoredDocument.InvoiceKind).ToList(),
                CreditNotes = _documents.Where(document => document.Kind == StoredDocument.CreditNoteKind).ToList(),
                Vouchers = _documents.Where(document => document.Kind == StoredDocument.VoucherKind).ToList()
            };
        }
    }

    #endregion

    #endregion
}
