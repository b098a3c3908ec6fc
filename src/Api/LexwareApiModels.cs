/*
 * Plain data classes that Newtonsoft.Json maps to and from Lexware Office API payloads:
 * created-resource receipts, paged result lists, error bodies, the organization profile, taxonomy
 * entries, print layouts, contacts, articles and sales vouchers. They hold no logic, and their
 * nesting mirrors the JSON, so a voucher carries its address, line items, totals, tax breakdown
 * and conditions as child objects. Most numeric and boolean members are nullable, so a field
 * missing from a response stays null instead of becoming zero or false; the few non-nullable ones
 * lose that distinction. Dates are kept as raw strings and are not parsed here.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelveVo.Plugin.Misc.LexwareOffice.Api;

/// <summary>
/// Represents identifier and resource uri of a created resource
/// </summary>
public class LexwareCreatedResource
{
    /// <summary>
    /// Identifier of the new resource; ResourceUri below is its address as returned, kept as an
    /// unparsed string.
    /// </summary>
    public string Id { get; set; }

    public string ResourceUri { get; set; }

    /// <summary>
    /// Timestamps stay as the strings sent by the API; any parsing or time zone handling is up to
    /// the caller.
    /// </summary>
    public string CreatedDate { get; set; }

    public string UpdatedDate { get; set; }

    /// <summary>
    /// Null when the response has no version field, so callers can tell a missing version from
    /// version 0.
    /// </summary>
    public int? Version { get; set; }
}

/// <summary>
/// Represents a page of a result list
/// </summary>
public class LexwarePage<T>
{
    /// <summary>
    /// Items of the current page; may be null if the payload omits them, so check before iterating.
    /// </summary>
    public List<T> Content { get; set; }

    /// <summary>
    /// All paging flags and counters are nullable: a response without them leaves null rather than
    /// false or 0, so a paging loop must null-check First, Last and TotalPages before deciding
    /// whether another page follows.
    /// </summary>
    public bool? First { get; set; }

    public bool? Last { get; set; }

    public int? TotalPages { get; set; }

    public int? TotalElements { get; set; }

    public int? NumberOfElements { get; set; }

    public int? Size { get; set; }

    public int? Number { get; set; }
}

/// <summary>
/// Represents an error response of the Lexware Office API
/// </summary>
public class LexwareApiError
{
    public string Message { get; set; }

    /// <summary>
    /// Status as carried in the error body itself; null if the body has none.
    /// </summary>
    public int? Status { get; set; }

    public string Error { get; set; }

    public string Path { get; set; }

    public string TraceId { get; set; }

    /// <summary>
    /// Field-level problems; an error body may fill this list, IssueList below, both or neither, so
    /// either can be null.
    /// </summary>
    public List<LexwareErrorDetail> Details { get; set; }

    /// <summary>
    /// The attribute fixes the JSON name to IssueList with a capital I, exactly as written here.
    /// </summary>
    [JsonProperty("IssueList")]
    public List<LexwareIssue> IssueList { get; set; }
}

/// <summary>
/// One field-level complaint inside LexwareApiError.Details: which field, which rule it broke and a
/// readable message.
/// </summary>
public class LexwareErrorDetail
{
    public string Violation { get; set; }

    public string Field { get; set; }

    public string Message { get; set; }
}

/// <summary>
/// One entry of LexwareApiError.IssueList.
/// </summary>
public class LexwareIssue
{
    /// <summary>
    /// JSON name pinned to i18nKey, so matching does not depend on how the property name would be
    /// cased.
    /// </summary>
    [JsonProperty("i18nKey")]
    public string I18nKey { get; set; }

    public string Source { get; set; }

    public string Type { get; set; }
}

/// <summary>
/// Represents the organization profile referenced by an API key
/// </summary>
public class LexwareProfile
{
    public string OrganizationId { get; set; }

    public string CompanyName { get; set; }

    /// <summary>
    /// Who created the organization and when; Date is a raw string like the other timestamps.
    /// </summary>
    public LexwareProfileCreated Created { get; set; }

    public string ConnectionId { get; set; }

    /// <summary>
    /// Feature names as plain strings; null when the field is absent.
    /// </summary>
    public List<string> BusinessFeatures { get; set; }

    public string SubscriptionStatus { get; set; }

    public string TaxType { get; set; }

    /// <summary>
    /// Nullable, so an absent flag is not read as false.
    /// </summary>
    public bool? SmallBusiness { get; set; }

    public string DistanceSalesPrinciple { get; set; }
}

public class LexwareProfileCreated
{
    public string UserId { get; set; }

    public string UserName { get; set; }

    public string UserEmail { get; set; }

    public string Date { get; set; }
}

/// <summary>
/// Represents a country of the taxonomy
/// </summary>
public class LexwareCountry
{
    public string CountryCode { get; set; }

    /// <summary>
    /// Both country names carry explicit JSON names ending in uppercase EN and DE, a spelling the
    /// property names do not use.
    /// </summary>
    [JsonProperty("countryNameEN")]
    public string CountryNameEn { get; set; }

    [JsonProperty("countryNameDE")]
    public string CountryNameDe { get; set; }

    public string TaxClassification { get; set; }
}

/// <summary>
/// Represents a printing layout in the Lexware Office organization
/// </summary>
public class LexwarePrintLayout
{
    public string Id { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Plain bool: a layout whose payload lacks this flag deserializes as not default.
    /// </summary>
    public bool Default { get; set; }
}

/// <summary>
/// Represents a posting category of the taxonomy
/// </summary>
public class LexwarePostingCategory
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string Type { get; set; }

    /// <summary>
    /// ContactRequired and SplitAllowed are plain bools, so a missing flag reads as false.
    /// </summary>
    public bool ContactRequired { get; set; }

    public bool SplitAllowed { get; set; }

    public string GroupName { get; set; }
}

/// <summary>
/// Represents a contact (customer or vendor)
/// </summary>
public class LexwareContact
{
    public string Id { get; set; }

    public int? Version { get; set; }

    /// <summary>
    /// Customer and Vendor are separate nullable objects inside Roles, so a contact can carry
    /// either, both or neither.
    /// </summary>
    public LexwareContactRoles Roles { get; set; }

    /// <summary>
    /// Company and Person are separate optional parts; a payload can fill one and leave the other
    /// null.
    /// </summary>
    public LexwareContactCompany Company { get; set; }

    public LexwareContactPerson Person { get; set; }

    public LexwareContactAddresses Addresses { get; set; }

    public LexwareContactEmails EmailAddresses { get; set; }

    public LexwareContactPhones PhoneNumbers { get; set; }

    public string Note { get; set; }

    public bool? Archived { get; set; }
}

public class LexwareContactRoles
{
    public LexwareContactRole Customer { get; set; }

    public LexwareContactRole Vendor { get; set; }
}

/// <summary>
/// Number and Tags of one role; Number is nullable, so a role without a number stays null.
/// </summary>
public class LexwareContactRole
{
    public int? Number { get; set; }

    public List<string> Tags { get; set; }
}

public class LexwareContactCompany
{
    public string Name { get; set; }

    public string TaxNumber { get; set; }

    public string VatRegistrationId { get; set; }

    public bool? AllowTaxFreeInvoices { get; set; }

    /// <summary>
    /// Reuses LexwareContactPerson, so Primary, EmailAddress and PhoneNumber appear per person here
    /// as well as on the contact's single Person.
    /// </summary>
    public List<LexwareContactPerson> ContactPersons { get; set; }
}

public class LexwareContactPerson
{
    public string Salutation { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public bool? Primary { get; set; }

    public string EmailAddress { get; set; }

    public string PhoneNumber { get; set; }
}

/// <summary>
/// Billing and Shipping are lists, so a contact can hold several addresses of each kind or none.
/// </summary>
public class LexwareContactAddresses
{
    public List<LexwareContactAddress> Billing { get; set; }

    public List<LexwareContactAddress> Shipping { get; set; }
}

public class LexwareContactAddress
{
    public string Supplement { get; set; }

    public string Street { get; set; }

    public string Zip { get; set; }

    public string City { get; set; }

    public string CountryCode { get; set; }
}

/// <summary>
/// Each e-mail category is a list of plain strings; an absent category stays null rather than
/// empty.
/// </summary>
public class LexwareContactEmails
{
    public List<string> Business { get; set; }

    public List<string> Office { get; set; }

    public List<string> Private { get; set; }

    public List<string> Other { get; set; }
}

public class LexwareContactPhones
{
    public List<string> Business { get; set; }

    public List<string> Office { get; set; }

    public List<string> Mobile { get; set; }

    public List<string> Private { get; set; }

    public List<string> Fax { get; set; }

    public List<string> Other { get; set; }
}

/// <summary>
/// Represents an article (product or service) of the catalogue
/// </summary>
public class LexwareArticle
{
    public string Id { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Type { get; set; }

    public string ArticleNumber { get; set; }

    public string Gtin { get; set; }

    public string Note { get; set; }

    public string UnitName { get; set; }

    /// <summary>
    /// Price holds both net and gross plus LeadingPrice and TaxRate; this class does no conversion
    /// between them.
    /// </summary>
    public LexwareArticlePrice Price { get; set; }

    public int? Version { get; set; }

    public bool? Archived { get; set; }
}

public class LexwareArticlePrice
{
    public decimal? NetPrice { get; set; }

    public decimal? GrossPrice { get; set; }

    /// <summary>
    /// LeadingPrice is a string as sent by the API, not an enum, so any value passes through
    /// unchecked.
    /// </summary>
    public string LeadingPrice { get; set; }

    public decimal? TaxRate { get; set; }
}

/// <summary>
/// Represents a sales voucher (invoice, credit note, down payment invoice, delivery note or order confirmation)
/// </summary>
public class LexwareSalesVoucher
{
    public string Id { get; set; }

    public string OrganizationId { get; set; }

    public string CreatedDate { get; set; }

    public string UpdatedDate { get; set; }

    public int? Version { get; set; }

    public string Language { get; set; }

    public bool? Archived { get; set; }

    /// <summary>
    /// VoucherStatus is a free string; no set of allowed values is enforced here.
    /// </summary>
    public string VoucherStatus { get; set; }

    public string VoucherNumber { get; set; }

    public string VoucherDate { get; set; }

    public string DueDate { get; set; }

    public LexwareVoucherAddress Address { get; set; }

    /// <summary>
    /// Line items, totals and tax amounts are passed through as received; nothing here checks that
    /// they add up.
    /// </summary>
    public List<LexwareLineItem> LineItems { get; set; }

    public LexwareTotalPrice TotalPrice { get; set; }

    public List<LexwareTaxAmount> TaxAmounts { get; set; }

    public LexwareTaxConditions TaxConditions { get; set; }

    public LexwarePaymentConditions PaymentConditions { get; set; }

    public LexwareShippingConditions ShippingConditions { get; set; }

    /// <summary>
    /// Links to other vouchers; null when the payload has none.
    /// </summary>
    public List<LexwareRelatedVoucher> RelatedVouchers { get; set; }

    public string PrintLayoutId { get; set; }

    public string Title { get; set; }

    public string Introduction { get; set; }

    public string Remark { get; set; }
}

/// <summary>
/// Address copied onto a voucher: unlike LexwareContactAddress it also carries ContactId and Name,
/// so it can point back to a contact and name the recipient.
/// </summary>
public class LexwareVoucherAddress
{
    public string ContactId { get; set; }

    public string Name { get; set; }

    public string Supplement { get; set; }

    public string Street { get; set; }

    public string City { get; set; }

    public string Zip { get; set; }

    public string CountryCode { get; set; }
}

public class LexwareLineItem
{
    public string Id { get; set; }

    public string Type { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Quantity is decimal, so fractional amounts such as 1.5 pass through without rounding.
    /// </summary>
    public decimal? Quantity { get; set; }

    public string UnitName { get; set; }

    public LexwareUnitPrice UnitPrice { get; set; }

    /// <summary>
    /// Nullable: a line with no discount field keeps null, not 0.
    /// </summary>
    public decimal? DiscountPercentage { get; set; }

    public decimal? LineItemAmount { get; set; }
}

/// <summary>
/// Per-unit price with currency, net, gross and rate side by side; no amount here is derived from
/// another.
/// </summary>
public class LexwareUnitPrice
{
    public string Currency { get; set; }

    public decimal? NetAmount { get; set; }

    public decimal? GrossAmount { get; set; }

    public decimal? TaxRatePercentage { get; set; }
}

/// <summary>
/// Voucher totals; the discount appears both as an absolute sum and as a percentage, each nullable.
/// </summary>
public class LexwareTotalPrice
{
    public string Currency { get; set; }

    public decimal? TotalNetAmount { get; set; }

    public decimal? TotalGrossAmount { get; set; }

    public decimal? TotalTaxAmount { get; set; }

    public decimal? TotalDiscountAbsolute { get; set; }

    public decimal? TotalDiscountPercentage { get; set; }
}

/// <summary>
/// Unlike the other amount types, these decimals are not nullable, so a missing field deserializes
/// as 0.
/// </summary>
public class LexwareTaxAmount
{
    public decimal TaxRatePercentage { get; set; }

    public decimal TaxAmount { get; set; }

    public decimal NetAmount { get; set; }
}
