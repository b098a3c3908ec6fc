using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Xunit;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Rules;

public class SmokeTests
{
    [Fact]
    public async Task Plugin_installs_and_its_services_resolve()
    {
        await using var shop = await TestShop.CreateAsync();
        Assert.NotNull(shop.Get<ILexwareOfficeService>());
    }
}
