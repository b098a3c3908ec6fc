/*
 * Defines the order sync table's string and decimal columns for table creation; the two id columns
 * take their length from the plugin's shared maximum id length, and every column listed here
 * except InvoiceTotal allows null.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Data
{
    public class LexwareOrderSyncBuilder : NopEntityBuilder<LexwareOrderSync>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table
                .WithColumn(nameof(LexwareOrderSync.ContactId)).AsString(LexwareOfficeDefaults.MaxIdLength).Nullable()
                .WithColumn(nameof(LexwareOrderSync.InvoiceId)).AsString(LexwareOfficeDefaults.MaxIdLength).Nullable()
                .WithColumn(nameof(LexwareOrderSync.InvoiceNumber)).AsString(50).Nullable()
                .WithColumn(nameof(LexwareOrderSync.InvoiceStatus)).AsString(10).Nullable()
                .WithColumn(nameof(LexwareOrderSync.UncertainTextHash)).AsString(LexwareOfficeDefaults.TextHashLength).Nullable()
                .WithColumn(nameof(LexwareOrderSync.InvoiceTotal)).AsDecimal(18, 4);
        }
    }
}
