// Stand-in for the Lexware Office public REST API: the routes (those LexwareHttpClient calls, plus /_standin/ for what a Lexware user does in the app).

using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Microsoft.AspNetCore.WebUtilities;

namespace LexwareApi;

/// <summary>
/// Maps the routes of the stand-in
/// </summary>
public static class LexwareEndpoints
{
    #region Fields

    /// <summary>
    /// JSON: camelCase, case-insensitive reading, nulls omitted; names the plug-in's models set by Newtonsoft [JsonProperty] kept (countryNameEN)
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers =
            {
                info =>
                {
                    foreach (var property in info.Properties)
                    {
                        if (property.AttributeProvider?.GetCustomAttributes(typeof(Newtonsoft.Json.JsonPropertyAttribute), true).FirstOrDefault()
                            is Newtonsoft.Json.JsonPropertyAttribute { PropertyName: { } name })
                            property.Name = name;
                    }
                }
            }
        }
    };

    #endregion

    #region Utilities

    private static IResult Json(object value, int status = StatusCodes.Status200OK) => Results.Json(value, JsonOptions, statusCode: status);

    /// <summary>
    /// Answers an error in the shape LexwareHttpClient.ParseError reads
    /// </summary>
    public static IResult Error(HttpContext context, int status, string message, List<LexwareErrorDetail> details = null) => Json(new ApiError
    {
        Timestamp = Clock.Format(Clock.Now()),
        Status = status,
        Error = ReasonPhrases.GetReasonPhrase(status),
        Path = context.Request.Path,
        TraceId = context.TraceIdentifier,
        Message = message,
        Details = details
    }, status);

    private static IResult NotFound(HttpContext context, string id) => Error(context, StatusCodes.Status404NotFound, $"Resource {id} not found.");

    private static IResult ToResult<T>(HttpContext context, StoreResult<T> result) => result.IsSuccess
        ? Json(result.Value, result.Status)
        : Error(context, result.Status, result.Message, result.Details);

    private static string BaseUrl(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}/";

    private static bool IsTrue(HttpContext context, string key) => bool.TryParse(context.Request.Query[key].ToString(), out var value) && value;

    /// <summary>
    /// Reads a JSON body; answers 415 or 400 when there is none
    /// </summary>
    private static async Task<(T Value, IResult Error)> ReadBodyAsync<T>(HttpContext context) where T : class
    {
        if (!context.Request.HasJsonContentType())
            return (null, Error(context, StatusCodes.Status415UnsupportedMediaType, "Content-Type must be application/json."));

        try
        {
            var value = await JsonSerializer.DeserializeAsync<T>(context.Request.Body, JsonOptions, context.RequestAborted);
            if (value != null)
                return (value, null);
        }
        catch (JsonException exception)
        {
            return (null, Error(context, StatusCodes.Status400BadRequest, "Malformed JSON: " + exception.Message));
        }

        return (null, Error(context, StatusCodes.Status400BadRequest, "Validation failed for request.",
            new List<LexwareErrorDetail> { new() { Field = "body", Violation = "NOTNULL", Message = "The request body must not be empty." } }));
    }

    /// <summary>
    /// Reads the paging parameters (page from 0, size 1..250, default 25)
    /// </summary>
    private static (int Page, int Size) GetPaging(HttpContext context)
    {
        var page = int.TryParse(context.Request.Query["page"], out var number) && number > 0 ? number : 0;
        var size = int.TryParse(context.Request.Query["size"], out var count) && count > 0 ? Math.Min(count, 250) : 25;

        return (page, size);
    }

    /// <summary>
    /// Reads a comma list that may repeat (voucherType=a,b&amp;voucherType=c)
    /// </summary>
    private static HashSet<string> GetList(HttpContext context, string key)
    {
        return context.Request.Query[key]
            .SelectMany(value => (value ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .ToHashSet(StringComparer.InvariantCultureIgnoreCase);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Answers 401 unless the call carries the bearer key (the /_standin/ routes are open)
    /// </summary>
    public static async Task CheckApiKeyAsync(HttpContext context, RequestDelegate next)
    {
        var options = context.RequestServices.GetRequiredService<LexwareStore>().Options;
        var header = context.Request.Headers.Authorization.ToString();
        var authorized = header.StartsWith("Bearer ", StringComparison.InvariantCultureIgnoreCase)
                         && string.Equals(header[7..].Trim(), options.ApiKey, StringComparison.Ordinal);

        // Every authorized call is let through at any rate; the Lexware Office API limits each
        // client to a few calls per second and answers 429 Too Many Requests beyond that, which
        // this stub never does.
        if (authorized || context.Request.Path.StartsWithSegments("/_standin"))
        {
            await next(context);
            return;
        }

        context.Response.Headers.WWWAuthenticate = "Bearer";
        await Error(context, StatusCodes.Status401Unauthorized, "Unauthorized").ExecuteAsync(context);
    }

    /// <summary>
    /// Maps the API routes and the stand-in routes
    /// </summary>
    public static void Map(WebApplication app)
    {
        #region Profile and lists

        app.MapGet("/profile", (LexwareStore store) => Json(store.GetProfile()));
        app.MapGet("/countries", () => Json(LexwareStore.Countries));
        app.MapGet("/print-layouts", () => Json(LexwareStore.PrintLayouts));
        app.MapGet("/posting-categories", () => Json(LexwareStore.PostingCategories));

        #endregion

        #region Contacts and articles

        app.MapPost("/contacts", async (HttpContext context, LexwareStore store) =>
        {
            var (contact, error) = await ReadBodyAsync<Contact>(context);

            return error ?? ToResult(context, store.CreateContact(contact, BaseUrl(context)));
        });

        app.MapGet("/contacts", (HttpContext context, LexwareStore store) =>
        {
            var exact = string.Equals(context.Request.Query["email-matchType"], "EXACT", StringComparison.InvariantCultureIgnoreCase);
            var (page, size) = GetPaging(context);

            return Json(LexwareStore.ToPage(store.FindContacts(context.Request.Query["email"], exact), page, size));
        });

        app.MapPost("/articles", async (HttpContext context, LexwareStore store) =>
        {
            var (article, error) = await ReadBodyAsync<Article>(context);

            return error ?? ToResult(context, store.CreateArticle(article, BaseUrl(context)));
        });

        app.MapGet("/articles", (HttpContext context, LexwareStore store) =>
        {
            var (page, size) = GetPaging(context);

            return Json(LexwareStore.ToPage(store.FindArticles(context.Request.Query["articleNumber"]), page, size));
        });

        #endregion

        #region Invoices and credit notes

        app.MapPost("/invoices", async (HttpContext context, LexwareStore store) =>
        {
            var (invoice, error) = await ReadBodyAsync<SalesVoucher>(context);

            return error ?? ToResult(context, store.CreateInvoice(invoice, IsTrue(context, "finalize"), BaseUrl(context)));
        });

        app.MapGet("/invoices/{id}/document", (HttpContext context, LexwareStore store, string id) =>
            ToResult(context, store.GetDocumentFile(id, StoredDocument.InvoiceKind)));

        app.MapPost("/credit-notes", async (HttpContext context, LexwareStore store) =>
        {
            var (creditNote, error) = await ReadBodyAsync<SalesVoucher>(context);

            return error ?? ToResult(context, store.CreateCreditNote(creditNote, context.Request.Query["precedingSalesVoucherId"],
                IsTrue(context, "finalize"), BaseUrl(context)));
        });

        foreach (var (path, kind) in new[] { ("invoices", StoredDocument.InvoiceKind), ("credit-notes", StoredDocument.CreditNoteKind) })
        {
            app.MapGet($"/{path}/{{id}}", (HttpContext context, LexwareStore store, string id) =>
                store.GetSalesVoucher(id, kind) is { } voucher ? Json(voucher) : NotFound(context, id));

            app.MapGet($"/{path}/{{id}}/file", (HttpContext context, LexwareStore store, string id) =>
            {
                var result = store.GetPdf(id, kind);

                return result.IsSuccess
                    ? Results.File(result.Value.Content, "application/pdf", result.Value.FileName)
                    : Error(context, result.Status, result.Message);
            });
        }

        #endregion

        #region Bookkeeping vouchers

        app.MapPost("/vouchers", async (HttpContext context, LexwareStore store) =>
        {
            var (voucher, error) = await ReadBodyAsync<BookkeepingVoucher>(context);

            return error ?? ToResult(context, store.CreateVoucher(voucher, BaseUrl(context)));
        });

        app.MapGet("/vouchers/{id}", (HttpContext context, LexwareStore store, string id) =>
            store.GetVoucher(id) is { } voucher ? Json(voucher) : NotFound(context, id));

        app.MapPost("/vouchers/{id}/files", async (HttpContext context, LexwareStore store, string id) =>
        {
            if (!context.Request.HasFormContentType)
                return Error(context, StatusCodes.Status415UnsupportedMediaType, "Content-Type must be multipart/form-data.");

            var form = await context.Request.ReadFormAsync(context.RequestAborted);
            var file = form.Files.GetFile("file");
            if (file == null)
            {
                return Error(context, StatusCodes.Status400BadRequest, "Validation failed for request.",
                    new List<LexwareErrorDetail> { new() { Field = "file", Violation = "NOTNULL", Message = "The multipart part \"file\" is missing." } });
            }

            using var stream = new MemoryStream();
            await file.CopyToAsync(stream, context.RequestAborted);

            return ToResult(context, store.AddVoucherFile(id, file.FileName, file.ContentType, stream.ToArray()));
        }).DisableAntiforgery();

        #endregion

        #region Voucher list and payments

        app.MapGet("/voucherlist", (HttpContext context, LexwareStore store) =>
        {
            var errors = new List<LexwareErrorDetail>();
            DateOnly? ReadDate(string key)
            {
                var value = context.Request.Query[key].ToString();
                if (string.IsNullOrEmpty(value))
                    return null;

                if (Clock.TryParseDate(value, out var date))
                    return date;

                errors.Add(new LexwareErrorDetail { Field = key, Violation = "INVALID", Message = $"{key} must be yyyy-MM-dd." });
                return null;
            }

            var dateFrom = ReadDate("voucherDateFrom");
            var dateTo = ReadDate("voucherDateTo");
            if (errors.Any())
                return Error(context, StatusCodes.Status400BadRequest, "Validation failed for request.", errors);

            var (page, size) = GetPaging(context);
            var items = store.ListVouchers(GetList(context, "voucherType"), GetList(context, "voucherStatus"), dateFrom, dateTo,
                context.Request.Query["voucherNumber"], context.Request.Query["contactId"]);

            return Json(LexwareStore.ToPage(items, page, size));
        });

        app.MapGet("/payments/{id}", (HttpContext context, LexwareStore store, string id) =>
            store.GetPayment(id) is { } payment ? Json(payment) : NotFound(context, id));

        #endregion

        #region What a Lexware user does in the app

        app.MapPost("/_standin/invoices/{id}/finalize", (HttpContext context, LexwareStore store, string id) =>
            ToResult(context, store.FinalizeInvoice(id)));

        foreach (var (path, kind) in new[] { ("invoices", StoredDocument.InvoiceKind), ("vouchers", StoredDocument.VoucherKind) })
        {
            app.MapPost($"/_standin/{path}/{{id}}/pay", async (HttpContext context, LexwareStore store, string id) =>
                ToResult(context, store.BookPayment(id, kind, await ReadOptionalPaymentAsync(context))));

            app.MapPost($"/_standin/{path}/{{id}}/void", (HttpContext context, LexwareStore store, string id) =>
                ToResult(context, store.Void(id, kind)));
        }

        app.MapGet("/_standin/state", (LexwareStore store) => Json(store.GetState()));

        #endregion
    }

    /// <summary>
    /// Reads the optional body of the payment route ({"amount", "paymentItemType", "date"}); query parameters of the same names also work
    /// </summary>
    private static async Task<PaymentRequest> ReadOptionalPaymentAsync(HttpContext context)
    {
        PaymentRequest request = null;

        if (context.Request.HasJsonContentType())
        {
            try
            {
                request = await JsonSerializer.DeserializeAsync<PaymentRequest>(context.Request.Body, JsonOptions, context.RequestAborted);
            }
            catch (JsonException)
            {
            }
        }

        request ??= new PaymentRequest();
        var query = context.Request.Query;
        if (request.Amount == null && decimal.TryParse(query["amount"], System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out var amount))
            request.Amount = amount;

        request.PaymentItemType ??= query["paymentItemType"].ToString() is { Length: > 0 } type ? type : null;
        request.Date ??= query["date"].ToString() is { Length: > 0 } date ? date : null;

        return request;
    }

    #endregion
}
