/*
 * Assigns Lexware article ids and line types to the invoice lines collected as article candidates
 * in a draft. Candidates are grouped by article number, ignoring case, so each number is resolved
 * once. Resolution checks the static cache first, then searches Lexware, and in MatchAndCreate
 * mode creates the missing article. Newly resolved ids are cached as "id|type". A group that
 * cannot be resolved adds a warning to the draft and leaves its lines unchanged.
 */
using System.Security.Cryptography;
using System.ComponentModel;
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Infrastructure.Cache;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    public async Task MapArticlesAsync(LexwareOfficeSettings settings, LexwareInvoiceDraft draft, LexwareConnection connection,
        Nop.Core.Domain.Orders.Order order)
    {
        // Returns before any lookup when item sync is off or there is nothing to map.
        if (settings.ItemSyncMode == ItemSyncMode.Disabled || !draft.ArticleCandidates.Any())
            return;

        // The key hash is part of every article cache key, so ids cached for one API key are not
        // reused under another.
        var apiKeyHash = GetKeyHash(connection.ApiKey);
        // Because the comparer ignores case, "ABC-1" and "abc-1" form one group, and group.Key
        // keeps the first spelling seen.
        foreach (var group in draft.ArticleCandidates.GroupBy(candidate => candidate.ArticleNumber, StringComparer.InvariantCultureIgnoreCase))
        {
            // The first candidate supplies the data for a new article and the fallback type for a
            // cached value that has no type part.
            var firstCandidate = group.First();
            // Lowercasing the number makes the cache key agree with the case-insensitive grouping.
            var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(LexwareCacheKeys.ArticleIdCacheKey, apiKeyHash,
                group.Key.ToLowerInvariant());
            var cached = await _staticCacheManager.GetAsync<string?>(cacheKey, (string?)null);
            string? articleId = null;
            string? articleType = null;
            if (!string.IsNullOrEmpty(cached))
            {
                // Cached values have the form "id|type". A value without '|' yields only an id,
                // and the type then comes from the first candidate.
                var split = cached.Split('|');
                articleId = split[0];
                articleType = split.Length > 1 ? split[1] : firstCandidate.Type;
            }
            else
            {
                var response = await _lexwareHttpClient.FindArticlesAsync(connection, group.Key);
                if (!response.IsSuccess)
                {
                    // A failed search skips this group without caching anything, so the next call
                    // searches again.
                    draft.Warnings.Add($"Artikel {group.Key}: Lexware-Artikelsuche ist fehlgeschlagen: {response.Error}");
                    continue;
                }

                // Only an exact article number match, ignoring case, is accepted, and any other
                // search hits are ignored.
                var article = response.Data?.Content?.FirstOrDefault(found =>
                    string.Equals(found.ArticleNumber, group.Key, StringComparison.InvariantCultureIgnoreCase));

                if (article != null)
                {
                    articleId = article.Id;
                    articleType = article.Type;
                }
                else if (settings.ItemSyncMode == ItemSyncMode.MatchAndCreate)
                {
                    // With a net profile tax type, only the net price is sent and net is the
                    // leading price. Otherwise only the gross price is sent and gross leads.
                    var netPrices = string.Equals(settings.ProfileTaxType, TaxTypes.Net, StringComparison.InvariantCultureIgnoreCase);
                    var newArticle = new LexwareArticle
                    {
                        Title = firstCandidate.Title,
                        Description = firstCandidate.Description,
                        Type = firstCandidate.Type,
                        ArticleNumber = group.Key,
                        Gtin = firstCandidate.Gtin,
                        UnitName = firstCandidate.Line.UnitName,
                        Price = new LexwareArticlePrice
                        {
                            NetPrice = netPrices ? firstCandidate.NetPrice : null,
                            GrossPrice = netPrices ? null : firstCandidate.GrossPrice,
                            LeadingPrice = netPrices ? LeadingPrice.Net : LeadingPrice.Gross,
                            TaxRate = firstCandidate.TaxRate
                        }
                    };
                    var createResponse = await _lexwareHttpClient.CreateArticleAsync(connection, newArticle);
                    // A successful response without an id is treated as a failed creation.
                    if (!createResponse.IsSuccess || string.IsNullOrWhiteSpace(createResponse.Data?.Id))
                    {
                        draft.Warnings.Add($"Artikel {group.Key}: Lexware-Artikel konnte nicht angelegt werden: {createResponse.Error}");
                        await _logService.LogAsync(settings, order.StoreId, LexwareLogType.Item, LexwareLogLevel.Error,
                            $"Artikel {group.Key} / Bestellung {order.CustomOrderNumber}: Anlegen fehlgeschlagen: {createResponse.Error}",
                            createResponse.FormatDetails(), order.Id, group.Key);
                        continue;
                    }

                    articleId = createResponse.Data.Id;
                    articleType = firstCandidate.Type;
                    await _logService.LogAsync(settings, order.StoreId, LexwareLogType.Item, LexwareLogLevel.Success,
                        $"Artikel {group.Key} wurde beim Lexware-Mapping neu angelegt, Bestellung {order.CustomOrderNumber}",
                        createResponse.FormatDetails(), order.Id, group.Key);
                }
                else
                {
                    // Reached when no article matched and the sync mode does not allow creating
                    // one.
                    draft.Warnings.Add($"Kein Lexware-Artikel mit Artikelnummer {group.Key} gefunden und das Anlegen neuer Artikel ist deaktiviert.");
                    continue;
                }

                // Only ids that were just looked up or created are written to the cache. Every
                // failure path has already continued, so failures are never cached.
                await _staticCacheManager.SetAsync(cacheKey, $"{articleId}|{articleType}");
            }

            // All lines in the group share the same article id.
            foreach (var candidate in group)
            {
                candidate.Line.Id = articleId;
                // The comparison ignores case. Any type other than the product record type,
                // including null, becomes a service line.
                candidate.Line.Type = string.Equals(articleType, LexwareRecordTypes.Product, StringComparison.InvariantCultureIgnoreCase)
                    ? LexwareLineTypes.Product
                    : LexwareLineTypes.Service;
            }
        }
    }
}
