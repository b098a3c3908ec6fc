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
                .WithColumn(nameof(LexwareOrderSync.TransactionId)).AsString(100).Nullable()
                .WithColumn(nameof(LexwareOrderSync.InvoiceId)).AsString(100).Nullable()
                .WithColumn(nameof(LexwareOrderSync.InvoiceNumber)).AsString(50).Nullable()
                .WithColumn(nameof(LexwareOrderSync.VoucherStatus)).AsString(10).Nullable()
                .WithColumn(nameof(LexwareOrderSync.PaymentStatus)).AsString(50).Nullable()
                .WithColumn(nameof(LexwareOrderSync.InvoiceUrl)).AsString(100).Nullable()
                .WithColumn(nameof(LexwareOrderSync.RefundVoucher)).AsString(100).Nullable()
                .WithColumn(nameof(LexwareOrderSync.ContentHash)).AsString(64).Nullable()
                .WithColumn(nameof(LexwareOrderSync.ReversalAmount)).AsDecimal(18, 4);
        }
    }
}
