/*
 * Tests the log service against a TestShop. The cases cover whether LogAsync writes under the log
 * mode, cutting long details, counting entries per order, and cleanup driven by the retention
 * settings of the stores.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Nop.Data;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Misc.LexwareOffice.Tests.Rules;

public class LogTests
{
    [Fact]
    public async Task LogAsync_writes_as_the_log_mode_says_cuts_the_details_and_counts_per_order()
    {
        await using var shop = await TestShop.CreateAsync();
        var log = shop.Get<ILexwareLogService>();
        var settings = await shop.Get<ISettingService>().LoadSettingAsync<LexwareOfficeSettings>();

        // Details 10 characters longer than MaxLoggedDetailsLength are stored cut down to exactly
        // that length.
        await log.LogAsync(settings, 1, LexwareLogType.OrderUpload, LexwareLogLevel.Error, "long",
            new string('d', LexwareOfficeDefaults.MaxLoggedDetailsLength + 10), orderId: 7);
        // A null settings object still writes the entry, so order 7 ends up with two entries.
        await log.LogAsync(null, 1, LexwareLogType.OrderUpload, LexwareLogLevel.Info, "no settings", orderId: 7);
        await log.LogAsync(settings, 1, LexwareLogType.OrderUpload, LexwareLogLevel.Info, "other order", orderId: 8);
        // Once LogMode is set to value 1, the following Info entry is not written.
        settings.LogMode = (IntegrationLogMode)1;
        await log.LogAsync(settings, 1, LexwareLogType.OrderUpload, LexwareLogLevel.Info, "mode off", orderId: 7);

        Assert.Equal(2, await log.CountByOrderAsync(7));
        var entry = (await log.SearchLogsAsync(text: "long")).Single();
        Assert.Equal((LexwareOfficeDefaults.MaxLoggedDetailsLength, 7), (entry.Details.Length, entry.OrderId));
    }

    [Fact]
    public async Task DeleteOldRecords_keeps_the_retention_days_of_all_stores_and_everything_at_zero()
    {
        await using var shop = await TestShop.CreateAsync();
        var log = shop.Get<ILexwareLogService>();
        var repository = shop.Get<IRepository<LexwareLog>>();
        var settingService = shop.Get<ISettingService>();
        await repository.InsertAsync([
            new LexwareLog { Message = "old", CreatedOnUtc = DateTime.UtcNow.AddDays(-31) },
            new LexwareLog { Message = "recent", CreatedOnUtc = DateTime.UtcNow.AddDays(-29) }]);
        // Store 1 keeps logs for 1 day, while the all-stores value stays at the installed 30. The
        // 31-day-old row is deleted but the 29-day-old row survives, so one store's shorter
        // retention does not remove what another scope keeps.
        await settingService.SetSettingAsync($"{nameof(LexwareOfficeSettings)}.{nameof(LexwareOfficeSettings.LogRetentionDays)}", 1, storeId: 1);

        await log.DeleteOldRecordsAsync();
        Assert.Equal("recent", (await log.SearchLogsAsync()).Single().Message);

        // A retention of 0 in the all-stores scope keeps everything: the 400-day-old row survives
        // even though store 1 still says 1 day.
        await settingService.SetSettingAsync($"{nameof(LexwareOfficeSettings)}.{nameof(LexwareOfficeSettings.LogRetentionDays)}", 0);
        await repository.InsertAsync(new LexwareLog { Message = "old", CreatedOnUtc = DateTime.UtcNow.AddDays(-400) });
        await log.DeleteOldRecordsAsync();
        Assert.Equal(2, (await log.SearchLogsAsync()).TotalCount);
    }
}
