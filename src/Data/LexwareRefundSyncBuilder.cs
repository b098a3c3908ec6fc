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
                .WithColumn(nameof(LexwareRefundSync.PaymentRefundId)).AsString(100).Nullable()
                .WithColumn(nameof(LexwareRefundSync.RefundPaymentId)).AsString(100).Nullable()
                .WithColumn(nameof(LexwareRefundSync.VoucherStatus)).AsString(50).Nullable()
                .WithColumn(nameof(LexwareRefundSync.CreditNoteId)).AsString(100).Nullable()
                .WithColumn(nameof(LexwareRefundSync.ReversalAmount)).AsDecimal(18, 4);
        }
    }
}
