using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Represents HTTP client for the Lexware office API
/// </summary>
public class LexwareHttpClient
{
    #region Fields

    protected readonly ZENDATRALogger _zendatraLogger;
    protected readonly HttpClient _httpClient;
    protected readonly ISettingService _settingService;

    private static readonly ConcurrentDictionary<string, SlotState> _slotStates = new();

    #endregion

    #region Ctor

    public LexwareHttpClient(ZENDATRALogger zendatraLogger,
        HttpClient httpClient,
        ISettingService settingService)
    {
        //configure client timeout
        httpClient.Timeout = Timeout.InfiniteTimeSpan;

        //configure client
        httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(LexwareOfficeDefaults.UserAgent);

        _zendatraLogger = zendatraLogger;
        _httpClient = httpClient;
        _settingService = settingService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Masks the API key for debug output.
    /// </summary>
    public static string Mask(string secret)
    {
        if (string.IsNullOrEmpty(secret))
            return string.Empty;

        if (secret.Length > 12)
            return "***" + secret.Trim()[^4..];

        return "***";
    }

    /// <summary>
    /// Hashes the API key for the process-local rate-limit slots.
    /// </summary>
    protected static string GetHash(string text)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text?.Trim() ?? string.Empty)));
    }

    /// <summary>
    /// Waits until the sustainable request rate allows the next request.
    /// </summary>
    protected static async Task WaitForSlotAsync(string apiKey)
    {
        var state = _slotStates.GetOrAdd(GetHash(apiKey), _ => new SlotState());

        TimeSpan waitTime;
        lock (state.Sync)
        {
            var now = DateTime.UtcNow;
            var nextSlot = state.NextSlotUtc > now ? state.NextSlotUtc : now;

            state.NextSlotUtc = nextSlot.Add(LexwareOfficeDefaults.MinRequestInterval);

            waitTime = nextSlot - now;
        }

        if (waitTime > TimeSpan.Zero)
            await Task.Delay(waitTime);
    }

    /// <summary>
    /// Delays all further requests for this API key for the duration.
    /// </summary>
    protected static void DelaySlots(string apiKey, TimeSpan delay)
    {
        var state = _slotStates.GetOrAdd(GetHash(apiKey), _ => new SlotState());

        lock (state.Sync)
        {
            var until = DateTime.UtcNow.Add(delay);

            if (until > state.NextSlotUtc)
                state.NextSlotUtc = until;
        }
    }

    /// <summary>
    /// Gets whether debug output is enabled.
    /// </summary>
    protected async Task<bool> IsDebugEnabledAsync()
    {
        if (_showDebugInfo == null)
            _showDebugInfo = (await _settingService.LoadSettingAsync<LexwareOfficeSettings>()).showDebugInfo;

        return _showDebugInfo.Value;
    }

    private bool? _showDebugInfo;

    /// <summary>
    /// Gets the wait time for a retry from the Retry-After header or an exponential backoff.
    /// </summary>
    protected static TimeSpan GetRetryDelay(HttpResponseMessage response, int attempt)
    {
        var retryAfter = response?.Headers.RetryAfter;

        if (retryAfter?.Delta is { } delta && delta > TimeSpan.Zero)
            return delta;

        if (retryAfter?.Date is { } date && date > DateTimeOffset.UtcNow)
            return date - DateTimeOffset.UtcNow;

        return TimeSpan.FromSeconds(Math.Pow(2, attempt - 1));
    }

    /// <summary>
    /// Builds a query string from the given parameters.
    /// </summary>
    protected static string BuildQuery(IEnumerable<KeyValuePair<string, string>> query)
    {
        var parameters = query?
            .Where(parameter => !string.IsNullOrEmpty(parameter.Value))
            .Select(parameter => parameter.Key + "=" + Uri.EscapeDataString(parameter.Value))
            .ToList();

        return parameters?.Any() == true ? "?" + string.Join("&", parameters) : string.Empty;
    }

    /// <summary>
    /// Logs an API request (debug only).
    /// </summary>
    protected async Task LogRequestAsync<TResult>(LexwareResponse<TResult> result, int attempt, string apiKey)
    {
        if (!await IsDebugEnabledAsync())
            return;

        await _zendatraLogger.LogMessageAsync($"Attempt #{attempt}: {result.Method} {result.Url}{Environment.NewLine}" +
                                         $"Status: {result.StatusCode} | {result.DurationMs} ms | API key: {Mask(apiKey)}{Environment.NewLine}" +
                                         $"Request: {Truncate(result.RequestBody, 20000)}{Environment.NewLine}" +
                                         $"Response: {Truncate(result.Body, 20000)}" +
                                         (string.IsNullOrEmpty(result.Error) ? string.Empty : Environment.NewLine + "Error: " + result.Error));
    }

    /// <summary>
    /// Translates an error response into the result object and decides whether a retry is permitted.
    /// </summary>
    protected static bool ApplyError<TResult>(LexwareResponse<TResult> result, HttpResponseMessage response, bool isGet)
    {
        (result.Error, result.ErrorCode) = ParseError(result.StatusCode, result.Body);

        switch (response.StatusCode)
        {
            case HttpStatusCode.BadRequest:
            case HttpStatusCode.MethodNotAllowed:
            case HttpStatusCode.NotAcceptable:
            case HttpStatusCode.UnsupportedMediaType:
                result.IsValidationError = true;
                return false;

            case HttpStatusCode.Unauthorized:
                result.IsAuthorizationError = true;
                result.Error += " Please check the API key.";
                return false;

            case HttpStatusCode.PaymentRequired:
                result.IsAuthorizationError = true;
                result.Error += " The Lexware plan does not include this API.";
                return false;

            case HttpStatusCode.Forbidden:
                result.IsAuthorizationError = true;
                result.Error += " The insufficient scope prohibits the access.";
                return false;

            case HttpStatusCode.NotFound:
                result.IsNotFound = true;
                return false;

            case HttpStatusCode.Conflict:
                result.IsConflict = true;
                return false;

            case HttpStatusCode.TooManyRequests:
                return true;

            default:
                if (result.StatusCode >= 500)
                {
                    if (!isGet)
                        result.IsUncertain = true; //POST may have been processed despite the error

                    return isGet;
                }

                return false;
        }
    }

    /// <summary>
    /// Extracts the relevant error information from an API error response.
    /// </summary>
    public static (string Message, string ErrorCode) ParseError(int statusCode, string body)
    {
        var message = statusCode > 0 ? $"Lexware Office API Error HTTP Status {statusCode}" : "Lexware Office network failure";

        if (string.IsNullOrWhiteSpace(body))
            return (message, null);

        try
        {
            if (JToken.Parse(body) is JObject json)
            {
                var error = json.ToObject<LexwareApiError>(JsonSerializer.Create(SerializerSettings));

                var issues = error?.IssueList?
                    .Where(issue => issue != null)
                    .Select(issue => string.Join(" - ", new[]
                    {
                        issue.Type,
                        issue.I18nKey,
                        string.IsNullOrWhiteSpace(issue.Source) ? null : $"({issue.Source})"
                    }.Where(part => !string.IsNullOrWhiteSpace(part))))
                    .Where(text => !string.IsNullOrWhiteSpace(text))
                    .Distinct()
                    .ToList();

                if (issues?.Any() == true)
                    return (message + ": " + string.Join("; ", issues), error.IssueList.First().I18nKey);

                var details = error?.Details?
                    .Where(detail => detail != null)
                    .Select(detail => string.Join(" - ", new[] { detail.Field, detail.Message ?? detail.Violation }
                        .Where(part => !string.IsNullOrWhiteSpace(part))))
                    .Where(text => !string.IsNullOrWhiteSpace(text))
                    .Distinct()
                    .ToList();

                if (details?.Any() == true)
                    return (message + ": " + string.Join("; ", details), error.Details.First().Violation);

                if (!string.IsNullOrWhiteSpace(error?.Message))
                    return (message + ": " + error.Message, error.Error);
            }
        }
        catch
        {
            //not valid JSON - return the raw body
        }

        return (message + ": " + (body.Length > 500 ? body[..500] : body), null);
    }

    /// <summary>
    /// Escapes a value for the lucene search syntax.
    /// </summary>
    public static string EscapeSearchValue(string value)
    {
        return (value ?? string.Empty).Trim()
            .Replace("\\", @"\\")
            .Replace("?", @"\?")
            .Replace("*", @"\*")
            .Replace("\"", "\\\"")
            .Replace("~", @"\~")
            .Replace("^", @"\^");
    }

    /// <summary>
    /// Formats a German date with time zone specification for the API.
    /// </summary>
    public static string FormatDateTime(DateTime date)
    {
        var unspecifiedDate = DateTime.SpecifyKind(date.Date, DateTimeKind.Unspecified);
        var offset = GetGermanTimeZone().GetUtcOffset(unspecifiedDate);

        return new DateTimeOffset(unspecifiedDate, offset).ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Formats a date for the API.
    /// </summary>
    public static string FormatDate(DateTime date)
    {
        return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Parses a date from the API.
    /// </summary>
    public static DateTime? ParseDateTime(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        if (!DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date))
            return null;

        return date.UtcDateTime;
    }

    /// <summary>
    /// Gets the German time zone (Europe/Berlin).
    /// </summary>
    public static TimeZoneInfo GetGermanTimeZone()
    {
        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(LexwareOfficeDefaults.TimeZoneId);
        }
        catch
        {
        }

        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById("W. Europe Standard Time");
        }
        catch
        {
        }

        return TimeZoneInfo.Utc;
    }

    /// <summary>
    /// Gets today's date in the German time zone.
    /// </summary>
    public static DateTime GetGermanToday()
    {
        return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, GetGermanTimeZone()).Date;
    }

    /// <summary>
    /// Converts a UTC date to the German time zone date.
    /// </summary>
    public static DateTime ToGermanDate(DateTime utcDate)
    {
        return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcDate, DateTimeKind.Utc), GetGermanTimeZone()).Date;
    }

    /// <summary>
    /// Truncates a text for logging.
    /// </summary>
    public static string Truncate(string text, int maxLength)
    {
        return !string.IsNullOrEmpty(text) && text.Length > maxLength ? text[..maxLength] + " [...]" : text;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sends a JSON request to the API.
    /// </summary>
    /// <typeparam name="TResult">Type of the result</typeparam>
    /// <param name="connection">Connection</param>
    /// <param name="method">HTTP method</param>
    /// <param name="path">API path</param>
    /// <param name="query">Query parameters</param>
    /// <param name="body">Request object for serialization on send</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual async Task<LexwareResponse<TResult>> SendAsync<TResult>(LexwareConnection connection, HttpMethod method,
        string path, IEnumerable<KeyValuePair<string, string>> query = null, object body = null)
    {
        var url = LexwareOfficeDefaults.ApiUrl + path + BuildQuery(query);
        var json = body != null ? JsonConvert.SerializeObject(body, SerializerSettings) : null;
        var isGet = method == HttpMethod.Get;

        for (var attempt = 1; ; attempt++)
        {
            var result = new LexwareResponse<TResult> { Method = method.Method, Url = url, RequestBody = json };

            if (connection == null || !connection.HasApiKey)
            {
                result.Error = "No API key has been stored.";
                result.IsAuthorizationError = true;

                return result;
            }

            await WaitForSlotAsync(connection.ApiKey);

            HttpResponseMessage response = null;

            using var request = new HttpRequestMessage(method, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", connection.ApiKey.Trim());
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(LexwareOfficeDefaults.JsonMediaType));

            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, LexwareOfficeDefaults.JsonMediaType);

            using var requestTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(LexwareOfficeDefaults.RequestTimeoutSeconds));

            var retry = false;
            var stopwatch = Stopwatch.StartNew();

            try
            {
                response = await _httpClient.SendAsync(request, requestTimeout.Token);

                var content = await response.Content.ReadAsStringAsync(requestTimeout.Token);

                stopwatch.Stop();

                result.StatusCode = (int)response.StatusCode;
                result.Body = content;
                result.IsSuccess = response.IsSuccessStatusCode;

                if (result.IsSuccess)
                {
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        try
                        {
                            result.Data = JsonConvert.DeserializeObject<TResult>(content, SerializerSettings);
                        }
                        catch (Exception exception)
                        {
                            result.IsSuccess = false;
                            result.IsUncertain = !isGet;
                            result.Error = "Invalid response from Lexware Office: " + exception.Message;
                        }
                    }
                }
                else
                {
                    retry = ApplyError(result, response, isGet);
                }
            }
            catch (OperationCanceledException)
            {
                stopwatch.Stop();

                result.Error = $"The request timed out after {LexwareOfficeDefaults.RequestTimeoutSeconds} seconds.";
                result.IsTimeout = true;
                result.IsUncertain = !isGet;
                retry = isGet;
            }
            catch (HttpRequestException exception)
            {
                stopwatch.Stop();

                result.Error = "Lexware Office network failure: " + exception.Message;
                retry = isGet || exception.HttpRequestError == HttpRequestError.ConnectionError
                    || exception.HttpRequestError == HttpRequestError.NameResolutionError;
                result.IsUncertain = !isGet && !retry;
            }

            result.DurationMs = (int)stopwatch.ElapsedMilliseconds;

            await LogRequestAsync(result, attempt, connection.ApiKey);

            var delay = retry ? GetRetryDelay(response, attempt) : TimeSpan.Zero;

            if (result.StatusCode == 429)
                DelaySlots(connection.ApiKey, delay);

            response?.Dispose();

            if (!retry || attempt >= LexwareOfficeDefaults.MaxAttemptsPerRequest || delay > LexwareOfficeDefaults.MaxRetryDelay)
            {
                if (result.StatusCode == 429)
                {
                    result.IsRateLimited = true;
                    result.RetryAtUtc = DateTime.UtcNow.Add(delay > TimeSpan.Zero ? delay : TimeSpan.FromMinutes(1));
                }

                return result;
            }

            if (delay > TimeSpan.Zero)
                await Task.Delay(delay);
        }
    }

    /// <summary>
    /// Downloads a binary resource from the API.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="path">API path</param>
    /// <param name="accept">Requested Accept MIME type</param>
    /// <returns>The asynchronous task whose result contains the result object, the content, the content type and the file name</returns>
    public virtual async Task<(LexwareResponse<object> Response, byte[] Content, string ContentType, string FileName)> DownloadAsync(
        LexwareConnection connection, string path, string accept = LexwareOfficeDefaults.PdfMediaType)
    {
        var url = LexwareOfficeDefaults.ApiUrl + path;

        for (var attempt = 1; ; attempt++)
        {
            var result = new LexwareResponse<object> { Method = HttpMethod.Get.Method, Url = url };

            if (connection == null || !connection.HasApiKey)
            {
                result.Error = "No API key has been stored.";
                result.IsAuthorizationError = true;

                return (result, null, null, null);
            }

            await WaitForSlotAsync(connection.ApiKey);

            HttpResponseMessage response = null;

            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", connection.ApiKey.Trim());
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(accept));

            using var requestTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(LexwareOfficeDefaults.RequestTimeoutSeconds));

            var retry = false;
            byte[] content = null;
            string contentType = null;
            string fileName = null;
            var stopwatch = Stopwatch.StartNew();

            try
            {
                response = await _httpClient.SendAsync(request, requestTimeout.Token);

                result.StatusCode = (int)response.StatusCode;
                result.IsSuccess = response.IsSuccessStatusCode;

                if (result.IsSuccess)
                {
                    content = await response.Content.ReadAsByteArrayAsync(requestTimeout.Token);
                    contentType = response.Content.Headers.ContentType?.MediaType;
                    fileName = (response.Content.Headers.ContentDisposition?.FileNameStar ?? response.Content.Headers.ContentDisposition?.FileName)?.Trim('"');
                    result.Body = $"{content.Length} bytes, content type: {contentType}, file name: {fileName}";
                }
                else
                {
                    result.Body = await response.Content.ReadAsStringAsync(requestTimeout.Token);
                    retry = ApplyError(result, response, true);
                }

                stopwatch.Stop();
            }
            catch (OperationCanceledException)
            {
                stopwatch.Stop();

                result.Error = $"The request timed out after {LexwareOfficeDefaults.RequestTimeoutSeconds} seconds.";
                result.IsTimeout = true;
                retry = true;
            }
            catch (HttpRequestException exception)
            {
                stopwatch.Stop();

                result.Error = "Lexware Office network failure: " + exception.Message;
                retry = true;
            }

            result.DurationMs = (int)stopwatch.ElapsedMilliseconds;

            await LogRequestAsync(result, attempt, connection.ApiKey);

            var delay = retry ? GetRetryDelay(response, attempt) : TimeSpan.Zero;

            if (result.StatusCode == 429)
                DelaySlots(connection.ApiKey, delay);

            response?.Dispose();

            if (!retry || attempt >= LexwareOfficeDefaults.MaxAttemptsPerRequest || delay > LexwareOfficeDefaults.MaxRetryDelay)
            {
                if (result.StatusCode == 429)
                {
                    result.IsRateLimited = true;
                    result.RetryAtUtc = DateTime.UtcNow.Add(delay > TimeSpan.Zero ? delay : TimeSpan.FromMinutes(1));
                }

                return (result, content, contentType, fileName);
            }

            if (delay > TimeSpan.Zero)
                await Task.Delay(delay);
        }
    }

    /// <summary>
    /// Uploads an attachment to a voucher.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="voucherId">Voucher ID</param>
    /// <param name="content">File content</param>
    /// <param name="fileName">File name</param>
    /// <returns>The asynchronous task whose result contains the upload acknowledgement</returns>
    public virtual async Task<LexwareResponse<LexwareFileUpload>> UploadVoucherFileAsync(LexwareConnection connection, string voucherId, byte[] content, string fileName)
    {
        var url = $"{LexwareOfficeDefaults.ApiUrl}{LexwareOfficeDefaults.VoucherPath}{Uri.EscapeDataString(voucherId)}/{LexwareOfficeDefaults.FilePath}";

        for (var attempt = 1; ; attempt++)
        {
            var result = new LexwareResponse<LexwareFileUpload>
                { Method = HttpMethod.Post.Method, Url = url, RequestBody = $"File {fileName}, {content?.Length ?? 0} bytes" };

            if (connection == null || !connection.HasApiKey)
            {
                result.Error = "No API key has been stored.";
                result.IsAuthorizationError = true;

                return result;
            }

            await WaitForSlotAsync(connection.ApiKey);

            HttpResponseMessage response = null;

            using var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", connection.ApiKey.Trim());
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(LexwareOfficeDefaults.JsonMediaType));

            using var form = new MultipartFormDataContent();

            var file = new ByteArrayContent(content ?? Array.Empty<byte>());
            file.Headers.ContentType = new MediaTypeHeaderValue(LexwareOfficeDefaults.OctetStreamMediaType);

            form.Add(file, "file", fileName);
            request.Content = form;

            using var requestTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(LexwareOfficeDefaults.RequestTimeoutSeconds));

            var retry = false;
            var stopwatch = Stopwatch.StartNew();

            try
            {
                response = await _httpClient.SendAsync(request, requestTimeout.Token);
                result.StatusCode = (int)response.StatusCode;
                result.Body = await response.Content.ReadAsStringAsync(requestTimeout.Token);
                result.IsSuccess = response.IsSuccessStatusCode;

                stopwatch.Stop();

                if (result.IsSuccess)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(result.Body))
                            result.Data = JsonConvert.DeserializeObject<LexwareFileUpload>(result.Body, SerializerSettings);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    retry = ApplyError(result, response, false);
                }
            }
            catch (OperationCanceledException)
            {
                stopwatch.Stop();

                result.Error = $"The request timed out after {LexwareOfficeDefaults.RequestTimeoutSeconds} seconds.";
                result.IsTimeout = true;
                result.IsUncertain = true;
            }
            catch (HttpRequestException exception)
            {
                stopwatch.Stop();

                result.Error = "Lexware Office network failure: " + exception.Message;
                retry = exception.HttpRequestError == HttpRequestError.ConnectionError
                    || exception.HttpRequestError == HttpRequestError.NameResolutionError;
                result.IsUncertain = !retry;
            }

            result.DurationMs = (int)stopwatch.ElapsedMilliseconds;

            await LogRequestAsync(result, attempt, connection.ApiKey);

            var delay = retry ? GetRetryDelay(response, attempt) : TimeSpan.Zero;

            if (result.StatusCode == 429)
                DelaySlots(connection.ApiKey, delay);

            response?.Dispose();

            if (!retry || attempt >= LexwareOfficeDefaults.MaxAttemptsPerRequest || delay > LexwareOfficeDefaults.MaxRetryDelay)
            {
                if (result.StatusCode == 429)
                {
                    result.IsRateLimited = true;
                    result.RetryAtUtc = DateTime.UtcNow.Add(delay > TimeSpan.Zero ? delay : TimeSpan.FromMinutes(1));
                }

                return result;
            }

            if (delay > TimeSpan.Zero)
                await Task.Delay(delay);
        }
    }

    /// <summary>
    /// Profile query to check the API key.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwareProfile>> GetProfileAsync(LexwareConnection connection)
    {
        return SendAsync<LexwareProfile>(connection, HttpMethod.Get, LexwareOfficeDefaults.ProfilePath);
    }

    /// <summary>
    /// Retrieves the country list.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<List<LexwareCountry>>> GetCountriesAsync(LexwareConnection connection)
    {
        return SendAsync<List<LexwareCountry>>(connection, HttpMethod.Get, LexwareOfficeDefaults.CountryPath);
    }

    /// <summary>
    /// Retrieves the available print layouts.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<List<LexwarePrintLayout>>> GetPrintLayoutsAsync(LexwareConnection connection)
    {
        return SendAsync<List<LexwarePrintLayout>>(connection, HttpMethod.Get, LexwareOfficeDefaults.PrintLayoutPath);
    }

    /// <summary>
    /// Retrieves the accounting categories.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<List<LexwarePostingCategory>>> GetPostingCategoriesAsync(LexwareConnection connection)
    {
        return SendAsync<List<LexwarePostingCategory>>(connection, HttpMethod.Get, LexwareOfficeDefaults.PostingCategoryPath);
    }

    /// <summary>
    /// Searches for contacts by email address.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="email">Email address</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwarePage<LexwareContact>>> FindContactsByEmailAsync(LexwareConnection connection, string email)
    {
        return SendAsync<LexwarePage<LexwareContact>>(connection, HttpMethod.Get, LexwareOfficeDefaults.ContactPath,
            new List<KeyValuePair<string, string>>
            {
                new("email", EscapeSearchValue(email)),
                new("email-matchType", "EXACT"),
                new("size", LexwareOfficeDefaults.ListPageSize.ToString(CultureInfo.InvariantCulture))
            });
    }

    /// <summary>
    /// Creates a new contact.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="contact">Contact</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwareCreatedResource>> CreateContactAsync(LexwareConnection connection, LexwareContact contact)
    {
        return SendAsync<LexwareCreatedResource>(connection, HttpMethod.Post, LexwareOfficeDefaults.ContactPath, null, contact);
    }

    /// <summary>
    /// Retrieves a contact.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="contactId">Contact ID</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwareContact>> GetContactAsync(LexwareConnection connection, string contactId)
    {
        return SendAsync<LexwareContact>(connection, HttpMethod.Get, LexwareOfficeDefaults.ContactPath + Uri.EscapeDataString(contactId));
    }

    /// <summary>
    /// Searches for articles by article number.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="articleNumber">Article number</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwarePage<LexwareArticle>>> FindArticlesAsync(LexwareConnection connection, string articleNumber)
    {
        return SendAsync<LexwarePage<LexwareArticle>>(connection, HttpMethod.Get, LexwareOfficeDefaults.ArticlePath,
            new List<KeyValuePair<string, string>>
            {
                new("articleNumber", articleNumber),
                new("size", LexwareOfficeDefaults.ListPageSize.ToString(CultureInfo.InvariantCulture))
            });
    }

    /// <summary>
    /// Creates a new article.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="article">Article</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwareCreatedResource>> CreateArticleAsync(LexwareConnection connection, LexwareArticle article)
    {
        return SendAsync<LexwareCreatedResource>(connection, HttpMethod.Post, LexwareOfficeDefaults.ArticlePath, null, article);
    }

    /// <summary>
    /// Creates an invoice.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="invoice">Invoice</param>
    /// <param name="finalize">Finalize the invoice directly</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwareCreatedResource>> CreateInvoiceAsync(LexwareConnection connection, LexwareSalesVoucher invoice, bool finalize)
    {
        return SendAsync<LexwareCreatedResource>(connection, HttpMethod.Post, LexwareOfficeDefaults.InvoicePath,
            finalize ? new List<KeyValuePair<string, string>> { new("finalize", "true") } : null, invoice);
    }

    /// <summary>
    /// Retrieves an invoice.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="invoiceId">Invoice ID</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwareSalesVoucher>> GetInvoiceAsync(LexwareConnection connection, string invoiceId)
    {
        return SendAsync<LexwareSalesVoucher>(connection, HttpMethod.Get, LexwareOfficeDefaults.InvoicePath + Uri.EscapeDataString(invoiceId));
    }

    /// <summary>
    /// Creates a credit note.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="creditNote">Credit note</param>
    /// <param name="precedingInvoiceId">Preceding invoice ID</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwareCreatedResource>> CreateCreditNoteAsync(LexwareConnection connection, LexwareSalesVoucher creditNote, string precedingInvoiceId)
    {
        var query = new List<KeyValuePair<string, string>> { new("finalize", "true") };

        if (!string.IsNullOrWhiteSpace(precedingInvoiceId))
            query.Insert(0, new("precedingSalesVoucherId", precedingInvoiceId));

        return SendAsync<LexwareCreatedResource>(connection, HttpMethod.Post, LexwareOfficeDefaults.CreditNotePath, query, creditNote);
    }

    /// <summary>
    /// Retrieves a credit note.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="creditNoteId">Credit note ID</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwareSalesVoucher>> GetCreditNoteAsync(LexwareConnection connection, string creditNoteId)
    {
        return SendAsync<LexwareSalesVoucher>(connection, HttpMethod.Get, LexwareOfficeDefaults.CreditNotePath + Uri.EscapeDataString(creditNoteId));
    }

    /// <summary>
    /// Downloads the PDF document of an invoice.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="invoiceId">Invoice ID</param>
    /// <returns>The asynchronous task whose result contains the result object, the PDF content and the file name</returns>
    public virtual async Task<(LexwareResponse<object> Response, byte[] Content, string FileName)> DownloadInvoicePdfAsync(LexwareConnection connection, string invoiceId)
    {
        var path = LexwareOfficeDefaults.InvoicePath + Uri.EscapeDataString(invoiceId) + "/" + LexwareOfficeDefaults.DocumentPath;
        var (response, content, contentType, fileName) = await DownloadAsync(connection, path, LexwareOfficeDefaults.PdfMediaType);

        if (response.IsSuccess && content is { Length: > 0 })
            return (response, content, fileName);

        if (!response.IsNotFound && response.StatusCode < 500)
            return (response, content, fileName);

        //request the document file and retry the download
        var status = await SendAsync<JObject>(connection, HttpMethod.Get,
            LexwareOfficeDefaults.InvoicePath + Uri.EscapeDataString(invoiceId) + "/" + LexwareOfficeDefaults.DocumentFileIdPath);

        if (!status.IsSuccess)
            return (response, content, fileName);

        var retry = await DownloadAsync(connection, path, LexwareOfficeDefaults.PdfMediaType);

        return (retry.Response, retry.Content, retry.FileName);
    }

    /// <summary>
    /// Downloads the PDF document of a credit note.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="creditNoteId">Credit note ID</param>
    /// <returns>The asynchronous task whose result contains the result object, the PDF content and the file name</returns>
    public virtual async Task<(LexwareResponse<object> Response, byte[] Content, string FileName)> DownloadCreditNotePdfAsync(LexwareConnection connection, string creditNoteId)
    {
        var path = LexwareOfficeDefaults.CreditNotePath + Uri.EscapeDataString(creditNoteId) + "/" + LexwareOfficeDefaults.PdfMediaPath;
        var (response, content, contentType, fileName) = await DownloadAsync(connection, path, LexwareOfficeDefaults.PdfMediaType);

        return (response, content, fileName);
    }

    /// <summary>
    /// Creates a bookkeeping voucher.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="voucher">Bookkeeping voucher</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwareCreatedResource>> CreateVoucherAsync(LexwareConnection connection, LexwareBookkeepingVoucher voucher)
    {
        return SendAsync<LexwareCreatedResource>(connection, HttpMethod.Post, LexwareOfficeDefaults.VoucherPath, null, voucher);
    }

    /// <summary>
    /// Retrieves a bookkeeping voucher.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="voucherId">Voucher ID</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwareBookkeepingVoucher>> GetVoucherAsync(LexwareConnection connection, string voucherId)
    {
        return SendAsync<LexwareBookkeepingVoucher>(connection, HttpMethod.Get, LexwareOfficeDefaults.VoucherPath + Uri.EscapeDataString(voucherId));
    }

    /// <summary>
    /// Queries the voucher list (invoices, credit notes).
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="voucherTypes">Comma-separated voucher types</param>
    /// <param name="voucherStatuses">Comma-separated voucher states</param>
    /// <param name="filters">Further query parameters</param>
    /// <param name="page">Page, zero-based</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwarePage<LexwareVoucherListItem>>> GetVoucherListAsync(LexwareConnection connection,
        string voucherTypes, string voucherStatuses, IEnumerable<KeyValuePair<string, string>> filters = null, int page = 0)
    {
        var query = new List<KeyValuePair<string, string>>
        {
            new("voucherType", voucherTypes),
            new("voucherStatus", voucherStatuses)
        };

        if (filters != null)
            query.AddRange(filters);

        query.Add(new("size", LexwareOfficeDefaults.ListPageSize.ToString(CultureInfo.InvariantCulture)));
        query.Add(new("page", page.ToString(CultureInfo.InvariantCulture)));

        return SendAsync<LexwarePage<LexwareVoucherListItem>>(connection, HttpMethod.Get, LexwareOfficeDefaults.VoucherListPath, query);
    }

    /// <summary>
    /// Retrieves the payment status of an invoice.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="voucherId">Invoice ID</param>
    /// <returns>The asynchronous task whose result contains the result object</returns>
    public virtual Task<LexwareResponse<LexwarePayment>> GetPaymentAsync(LexwareConnection connection, string voucherId)
    {
        return SendAsync<LexwarePayment>(connection, HttpMethod.Get, LexwareOfficeDefaults.PaymentPath + Uri.EscapeDataString(voucherId));
    }

    #endregion

    #region Properties

    /// <summary>
    /// Specifies the prefix of the setting keys that hold the synchronization state of a Lexware organization
    /// </summary>
    public const string SettingsPrefix = "LexwareOfficeSettings.";

    /// <summary>
    /// Serializer settings for Newtonsoft.Json.
    /// </summary>
    public static readonly JsonSerializerSettings SerializerSettings = new()
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        NullValueHandling = NullValueHandling.Ignore,
        Formatting = Formatting.None,
        Culture = CultureInfo.InvariantCulture,
        DateParseHandling = DateParseHandling.None,
        FloatParseHandling = FloatParseHandling.Decimal
    };

    #endregion

    #region Nested class

    /// <summary>
    /// Process-local state of an API key.
    /// </summary>
    private class SlotState
    {
        public readonly object Sync = new();

        public DateTime NextSlotUtc = DateTime.MinValue;
    }

    #endregion
}
