/*
 * Defines the refund sync table's credit note number, status and identifier columns as nullable,
 * length-bounded strings, with the two id columns sized by the plugin's shared maximum id length,
 * and Amount as a required decimal.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Data
{
    public class LexwareRefundSyncBuilder : NopEntityBuilder<LexwareRefundSync>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table
                .WithColumn(nameof(LexwareRefundSync.CreditNoteNumber)).AsString(100).Nullable()
                .WithColumn(nameof(LexwareRefundSync.OrganizationId)).AsString(LexwareOfficeDefaults.MaxIdLength).Nullable()
                .WithColumn(nameof(LexwareRefundSync.CreditNoteStatus)).AsString(50).Nullable()
                .WithColumn(nameof(LexwareRefundSync.CreditNoteId)).AsString(LexwareOfficeDefaults.MaxIdLength).Nullable()
                .WithColumn(nameof(LexwareRefundSync.Amount)).AsDecimal(18, 4);
        }
    }
}
