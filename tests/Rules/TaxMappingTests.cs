/*
 * Inserts eight tax mapping rows into a fresh test shop, then checks which row ResolveAsync
 * returns for each store, country and business flag. Each row's TaxType holds its name, so the
 * expected string identifies the winning row.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Xunit;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Rules;

public class TaxMappingTests
{
    /// <summary>
    /// Country ids for the rows below; a 0 in a row's store or country matches any value.
    /// </summary>
    private const int De = 10, At = 20, Fr = 30;

    [Theory]
    [InlineData(1, De, true, "store+country+type, lower display order")]
    [InlineData(2, De, true, "country+type")]
    [InlineData(1, De, false, "country")]
    [InlineData(2, De, false, "country")]
    [InlineData(2, Fr, false, "store+type")]
    [InlineData(1, Fr, false, "any")]
    [InlineData(3, At, true, "any")]
    public async Task Resolve_picks_the_most_specific_matching_rule_then_the_display_order(int storeId, int countryId, bool isBusiness,
        string expected)
    {
        // A new shop for each case keeps rows from other cases out of the lookup.
        await using var shop = await TestShop.CreateAsync();
        var service = shop.Get<ILexwareTaxMappingService>();
        foreach (var (store, country, type, displayOrder, name) in new[]
        {
            (0, 0, CustomerType.Any, 9, "any"),
            (0, De, CustomerType.Any, 0, "country"),
            (0, De, CustomerType.Business, 0, "country+type"),
            (1, De, CustomerType.Business, 5, "store+country+type"),
            (1, De, CustomerType.Business, 1, "store+country+type, lower display order"),
            (2, 0, CustomerType.Private, 0, "store+type"),
            (3, At, CustomerType.Private, 0, "other type"),
            (4, At, CustomerType.Any, 0, "other store")
        })
        {
            await service.InsertAsync(new LexwareTaxMapping
            {
                StoreId = store, CountryId = country, CustomerType = type, DisplayOrder = displayOrder, TaxType = name
            });
        }

        // Example: store 3, At, business gets "any", because the only At rows are Private or
        // belong to store 4.
        Assert.Equal(expected, (await service.ResolveAsync(storeId, countryId, isBusiness))?.TaxType);
    }
}
