/*
 * Builds the plugin's schema during installation by creating each table from its entity mapping
 * and then adding lookup indexes. Every step first checks the live schema and skips what already
 * exists, so Up can run against a database that already has some of the tables or indexes and only
 * adds the rest. The order sync table's OrderId index is unique, which allows at most one sync row
 * per order. Table names come from the name compatibility lookup, so checks, creates and deletes
 * all use the name the mapping layer assigns.
 */
using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Data
{
    /// <summary>
    /// Creates the four plugin tables and their indexes.
    /// </summary>
    [NopMigration("2026/10/15 09:14:52:6738215", "MelveVo.LexwareOffice base schema", MigrationProcessType.Installation)]
    public class SchemaMigration : Migration
    {
        /// <summary>
        /// Index names are fixed so that each existence check in Up looks for the same name its
        /// create step uses; renaming one would make a later run add a second index under the new
        /// name rather than skip.
        /// </summary>
        private const string IdxOrderSyncOrderId = "IX_ZENDATRA_LXO_OrderSync_OrderId";
        private const string IdxOrderSyncStoreStatus = "IX_ZENDATRA_LXO_OrderSync_StoreId_StatusId";
        private const string IdxOrderSyncStoreDocStatus = "IX_ZENDATRA_LXO_OrderSync_StoreId_DocumentStatusId";
        private const string IdxOrderSyncInvoiceId = "IX_ZENDATRA_LXO_OrderSync_InvoiceId";
        private const string IdxOrderSyncInvoiceNumber = "IX_ZENDATRA_LXO_OrderSync_InvoiceNumber";

        private const string IdxRefundSyncOrderId = "IX_ZENDATRA_LXO_RefundSync_OrderId";
        private const string IdxRefundSyncStoreStatus = "IX_ZENDATRA_LXO_RefundSync_StoreId_StatusId";
        private const string IdxRefundSyncCreditNote = "IX_ZENDATRA_LXO_RefundSync_CreditNoteId";

        private const string IdxLogCreatedOnUtc = "IX_ZENDATRA_LXO_Log_CreatedOnUtc";
        private const string IdxLogOrderId = "IX_ZENDATRA_LXO_Log_OrderId";

        /// <summary>
        /// Resolved on every access through NameCompatibilityManager, which can return a configured
        /// name in place of the entity type name.
        /// </summary>
        private static string OrderSyncTable => NameCompatibilityManager.GetTableName(typeof(LexwareOrderSync));
        private static string RefundSyncTable => NameCompatibilityManager.GetTableName(typeof(LexwareRefundSync));
        private static string LogTable => NameCompatibilityManager.GetTableName(typeof(LexwareLog));
        private static string TaxMappingTable => NameCompatibilityManager.GetTableName(typeof(LexwareTaxMapping));

        public override void Up()
        {
            // All tables are created before any index, because each index check and create below
            // needs its table to exist.
            if (!Schema.Table(OrderSyncTable).Exists())
                Create.TableFor<LexwareOrderSync>();

            if (!Schema.Table(RefundSyncTable).Exists())
                Create.TableFor<LexwareRefundSync>();

            if (!Schema.Table(LogTable).Exists())
                Create.TableFor<LexwareLog>();

            if (!Schema.Table(TaxMappingTable).Exists())
                Create.TableFor<LexwareTaxMapping>();

            // Order sync indexes
            if (!Schema.Table(OrderSyncTable).Index(IdxOrderSyncOrderId).Exists())
                Create.Index(IdxOrderSyncOrderId).OnTable(OrderSyncTable)
                    .OnColumn(nameof(LexwareOrderSync.OrderId)).Ascending()
                    .WithOptions().Unique().WithOptions().NonClustered();

            // StoreId is the leading column, so this index serves lookups by store alone as well
            // as by store and status together.
            if (!Schema.Table(OrderSyncTable).Index(IdxOrderSyncStoreStatus).Exists())
                Create.Index(IdxOrderSyncStoreStatus).OnTable(OrderSyncTable)
                    .OnColumn(nameof(LexwareOrderSync.StoreId)).Ascending()
                    .OnColumn(nameof(LexwareOrderSync.StatusId)).Ascending()
                    .WithOptions().NonClustered();

            // A second store-led index is needed because the store and status index cannot narrow
            // rows by DocumentStatusId.
            if (!Schema.Table(OrderSyncTable).Index(IdxOrderSyncStoreDocStatus).Exists())
                Create.Index(IdxOrderSyncStoreDocStatus).OnTable(OrderSyncTable)
                    .OnColumn(nameof(LexwareOrderSync.StoreId)).Ascending()
                    .OnColumn(nameof(LexwareOrderSync.DocumentStatusId)).Ascending()
                    .WithOptions().NonClustered();

            // InvoiceId and InvoiceNumber allow null and these indexes are not unique, so many
            // rows without an invoice can share an empty key.
            if (!Schema.Table(OrderSyncTable).Index(IdxOrderSyncInvoiceId).Exists())
                Create.Index(IdxOrderSyncInvoiceId).OnTable(OrderSyncTable)
                    .OnColumn(nameof(LexwareOrderSync.InvoiceId)).Ascending()
                    .WithOptions().NonClustered();

            if (!Schema.Table(OrderSyncTable).Index(IdxOrderSyncInvoiceNumber).Exists())
                Create.Index(IdxOrderSyncInvoiceNumber).OnTable(OrderSyncTable)
                    .OnColumn(nameof(LexwareOrderSync.InvoiceNumber)).Ascending()
                    .WithOptions().NonClustered();

            // Refund sync indexes
            if (!Schema.Table(RefundSyncTable).Index(IdxRefundSyncOrderId).Exists())
                Create.Index(IdxRefundSyncOrderId).OnTable(RefundSyncTable)
                    .OnColumn(nameof(LexwareRefundSync.OrderId)).Ascending()
                    .WithOptions().NonClustered();

            // Unlike the order sync table, the refund OrderId index above is not unique, so one
            // order can have several refund rows.
            if (!Schema.Table(RefundSyncTable).Index(IdxRefundSyncStoreStatus).Exists())
                Create.Index(IdxRefundSyncStoreStatus).OnTable(RefundSyncTable)
                    .OnColumn(nameof(LexwareRefundSync.StoreId)).Ascending()
                    .OnColumn(nameof(LexwareRefundSync.StatusId)).Ascending()
                    .WithOptions().NonClustered();

            // CreditNoteId allows null, and the index is not unique, so refunds still awaiting a
            // credit note can coexist.
            if (!Schema.Table(RefundSyncTable).Index(IdxRefundSyncCreditNote).Exists())
                Create.Index(IdxRefundSyncCreditNote).OnTable(RefundSyncTable)
                    .OnColumn(nameof(LexwareRefundSync.CreditNoteId)).Ascending()
                    .WithOptions().NonClustered();

            // Log indexes
            if (!Schema.Table(LogTable).Index(IdxLogCreatedOnUtc).Exists())
                Create.Index(IdxLogCreatedOnUtc).OnTable(LogTable)
                    .OnColumn(nameof(LexwareLog.CreatedOnUtc)).Descending()
                    .WithOptions().NonClustered();

            // The CreatedOnUtc index above is descending, so newest-first reads follow its order,
            // while this one finds the log entries of one order.
            if (!Schema.Table(LogTable).Index(IdxLogOrderId).Exists())
                Create.Index(IdxLogOrderId).OnTable(LogTable)
                    .OnColumn(nameof(LexwareLog.OrderId)).Ascending()
                    .WithOptions().NonClustered();
        }

        /// <summary>
        /// Removes only the log and tax mapping tables; the order sync and refund sync tables and
        /// their rows stay in place.
        /// </summary>
        public override void Down()
        {
            // Each delete checks existence first, so Down also completes when a table was never
            // created or is already gone.
            if (Schema.Table(LogTable).Exists())
                Delete.Table(LogTable);

            if (Schema.Table(TaxMappingTable).Exists())
                Delete.Table(TaxMappingTable);
        }
    }
}
