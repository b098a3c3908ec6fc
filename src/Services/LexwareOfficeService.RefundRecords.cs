/*
 * Records refunds and cancellations as LexwareRefundSync rows and finds orders whose nopCommerce
 * refunds or cancellation have no matching row. The two event handlers insert Pending rows when
 * the matching settings are on. Errors in those handlers are logged and not rethrown.
 * FindMissedRefundsAsync pages through a store's orders by payment or order status, and
 * GetMissedRefund works out the unrecorded part. AddMissedRefundAsync stores that part as an
 * Abandoned row with a log entry and an order note for manual follow-up.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Stores;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Models.Common;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services
{
    /// <summary>
    /// Represents plugin service implementation
    /// </summary>
    public partial class LexwareOfficeService : ILexwareOfficeService
    {
        /// <summary>
        /// Gets a refund of the order that has no record yet
        /// </summary>
        protected static (LexwareRefundType refundType, decimal amount, string reason)? GetMissedRefund(Order order, LexwareOrderSync record, IList<LexwareRefundSync> orderRefunds, bool cancellation)
        {
            // For a cancellation, any void row, in any status, or a full refund that is not
            // Skipped means nothing is missing. Otherwise a void for the row's invoice total is
            // reported, with the parameter name as reason.
            if (cancellation)
            {
                if (orderRefunds.Any(refund => refund.RefundType == LexwareRefundType.Void) ||
                    orderRefunds.Any(refund => refund.RefundType == LexwareRefundType.Full && refund.Status != LexwareRefundStatus.Skipped))
                    return null;

                return (LexwareRefundType.Void, record.InvoiceTotal, nameof(cancellation));
            }

            var nonCancelRefunds = orderRefunds.Where(refund => refund.RefundType != LexwareRefundType.Void).ToList();
            // Example: 100 refunded in the shop and rows for 30 and 50 give 20 missing. Rows of
            // every status count, including earlier Abandoned ones, so a later scan does not add
            // the same amount again.
            var refundedAmount = Math.Round(order.RefundedAmount - nonCancelRefunds.Sum(refund => refund.Amount), 2, MidpointRounding.AwayFromZero);

            if (refundedAmount <= decimal.Zero)
                return null;

            // Full is chosen only when no non-void row exists and the gap is within half a cent of
            // the total: total 49.99 with 49.99 gives Full, with 49.98 it gives Partial.
            var fullRefund = !nonCancelRefunds.Any() && refundedAmount >= order.OrderTotal - 0.005M;
            var refundType = fullRefund ? LexwareRefundType.Full : LexwareRefundType.Partial;

            return (refundType, refundedAmount,
                $"The order is refunded in nopCommerce ({order.RefundedAmount:f2} EUR) but has no completed refund in Lexware ({refundedAmount:f2} EUR in non-cancelled refunds)");
        }

        /// <summary>
        /// Adds a record for a missed refund that should be handled manually
        /// </summary>
        protected virtual async Task AddMissedRefundAsync(Order order, LexwareOfficeSettings settings, LexwareRefundType refundType, decimal amount, string reason)
        {
            var now = DateTime.UtcNow;
            // The row is stored as Abandoned rather than Pending. Its amount is rounded to four
            // decimals and its error text is cut to 4000 characters.
            var refund = new LexwareRefundSync
            {
                OrderId = order.Id,
                StoreId = order.StoreId,
                RefundType = refundType,
                Status = LexwareRefundStatus.Abandoned,
                Amount = Math.Round(amount, 4),
                LastError = CommonHelper.EnsureMaximumLength($"{reason}: a refund credit note for the missed refund should be created manually.", 4000),
                CreatedOnUtc = now,
                UpdatedOnUtc = now
            };

            await _orderSyncService.InsertRefundAsync(refund);

            await _logService.LogAsync(settings, order.StoreId, LexwareLogType.CreditNote, LexwareLogLevel.Warning,
                $"{DescribeRefund(refund, order)} is missed for the order: {refund.LastError}", null, order.Id);

            await AddOrderNoteAsync(order.Id, $"{DescribeRefund(refund, order)} is missed for the order: {refund.LastError}");
        }

        /// <summary>
        /// Finds orders that require but have no fully completed refund in Lexware
        /// </summary>
        protected virtual async Task FindMissedRefundsAsync(Store store, LexwareOfficeSettings settings, DateTime createdFromUtc)
        {
            // With both settings off there is nothing to scan.
            if (!settings.SyncRefunds && !settings.VoidCancelledOrders)
                return;

            // Each check pairs an order-status filter with a payment-status filter, leaving the
            // other null: refunds filter on refunded and partially refunded payments, voids on
            // cancelled orders.
            var refundChecks = new List<(List<int> orderStatusIds, List<int> paymentStatusIds)>();
            if (settings.SyncRefunds)
                refundChecks.Add((null, new List<int>
                {
                    (int)PaymentStatus.PartiallyRefunded,
                    (int)PaymentStatus.Refunded
                }));

            if (settings.VoidCancelledOrders)
                refundChecks.Add((new List<int>
                {
                    (int)OrderStatus.Cancelled
                }, null));

            foreach (var (orderStatusIds, paymentStatusIds) in refundChecks)
            {
                var pageIndex = 0;
                while (true)
                {
                    var orders = await _orderService.SearchOrdersAsync(store.Id, createdFromUtc: createdFromUtc,
                        osIds: orderStatusIds, psIds: paymentStatusIds, pageIndex: pageIndex, pageSize: LexwareOfficeDefaults.ScanPageSize);

                    var orderIds = orders.Select(order => order.Id).ToArray();
                    // Sync rows and refund rows are loaded once per page for all its orders
                    // instead of per order.
                    var records = (await _orderSyncService.GetByOrderIdsAsync(orderIds))
                        .ToDictionary(record => record.OrderId);
                    var refunds = (await _orderSyncService.GetRefundsByOrderIdsAsync(orderIds)).ToLookup(refund => refund.OrderId);

                    foreach (var order in orders)
                    {
                        // Only orders uploaded with an invoice id can be missing a refund; others
                        // are passed over.
                        if (!records.TryGetValue(order.Id, out var record) || record.Status != LexwareSyncStatus.Uploaded || string.IsNullOrWhiteSpace(record.InvoiceId))
                            continue;

                        // Only the cancellation check has no payment-status filter, so a null list
                        // marks it.
                        var cancellation = paymentStatusIds == null;

                        var missedRefund = GetMissedRefund(order, record, refunds[order.Id].ToList(), cancellation);

                        //the refund amounts of recently synced refunds may not be recorded yet, in which case the order is not actually missing a refund
                        if (missedRefund.HasValue && !(await _orderService.GetOrderNotesByOrderIdAsync(order.Id)).Any(note => note.CreatedOnUtc > DateTime.UtcNow.AddMinutes(-10)))
                        {
                            // Refund rows are re-read for this order alone because rows inserted
                            // after the page was loaded must be counted before anything is
                            // recorded as missed.
                            var orderRefunds = await _orderSyncService.GetRefundsByOrderIdAsync(order.Id);

                            missedRefund = GetMissedRefund(order, record, orderRefunds, cancellation);
                            if (missedRefund.HasValue)
                            {
                                var (refundType, amount, reason) = missedRefund.Value;

                                await AddMissedRefundAsync(order, settings, refundType, amount, reason);
                            }
                        }
                    }

                    // Paging ends after the last page of this check's results, then the next check
                    // starts at page zero.
                    if (!orders.HasNextPage)
                        break;

                    pageIndex++;
                }
            }
        }

        /// <summary>
        /// Create a refund record
        /// </summary>
        public virtual async Task HandleOrderRefundedAsync(Order order, decimal amount)
        {
            // A null order or a zero or negative amount adds no row.
            if (order == null || amount <= decimal.Zero)
                return;

            try
            {
                var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(order.StoreId);
                if (!settings.Enabled || !settings.SyncRefunds)
                    return;

                // Void rows are ignored, so a refund after a cancellation void can still be the
                // first one.
                var firstRefund = !(await _orderSyncService.GetRefundsByOrderIdAsync(order.Id)).Where(refund => refund.RefundType != LexwareRefundType.Void).Any();

                var now = DateTime.UtcNow;
                // Example: total 100 and a first refund of 100 give Full. Any later refund is
                // Partial even if it covers the rest.
                await _orderSyncService.InsertRefundAsync(new LexwareRefundSync
                {
                    OrderId = order.Id,
                    StoreId = order.StoreId,
                    RefundType = firstRefund && amount >= order.OrderTotal - 0.005M ? LexwareRefundType.Full : LexwareRefundType.Partial,
                    Status = LexwareRefundStatus.Pending,
                    Amount = Math.Round(amount, 4),
                    CreatedOnUtc = now,
                    UpdatedOnUtc = now
                });
            }
            catch (Exception exception)
            {
                // Both the plugin log and the nopCommerce logger get the error; it is not
                // rethrown, so the refund event itself is not interrupted.
                await LogMessageAsync($"Error adding the refund record for the order {order.Id} was refunded {amount} EUR, {exception.Message}");

                await _logger.ErrorAsync($"Error add Lexware Office refund record was refunded {amount:f2} for the order #{order.CustomOrderNumber}", exception);
            }
        }

        /// <summary>
        /// Create a void record
        /// </summary>
        public virtual async Task HandleOrderCancelledAsync(Order order)
        {
            // A null order adds no row.
            if (order == null)
                return;

            try
            {
                var settings = await _settingService.LoadSettingAsync<LexwareOfficeSettings>(order.StoreId);
                if (!settings.Enabled || !settings.VoidCancelledOrders)
                    return;

                //a cancelled order is voided in Lexware only when it has a Lexware invoice
                var record = await _orderSyncService.GetByOrderIdAsync(order.Id);
                // When the row is null, its Status is null and differs from Uploaded, so the
                // method returns before InvoiceId is read.
                if (record?.Status != LexwareSyncStatus.Uploaded || string.IsNullOrWhiteSpace(record.InvoiceId))
                    return;

                var refunds = await _orderSyncService.GetRefundsByOrderIdAsync(order.Id);

                //the order is already voided or fully refunded, skip voiding it
                if (refunds.Any(refund => refund.RefundType == LexwareRefundType.Void && refund.Status != LexwareRefundStatus.Skipped) || refunds.Any(refund => refund.RefundType == LexwareRefundType.Full && refund.Status != LexwareRefundStatus.Skipped))
                    return;

                var now = DateTime.UtcNow;
                // The void amount is the stored invoice total rounded to four decimals; it may be
                // reduced later when refunds were already sent.
                await _orderSyncService.InsertRefundAsync(new LexwareRefundSync
                {
                    OrderId = order.Id,
                    StoreId = order.StoreId,
                    RefundType = LexwareRefundType.Void,
                    Status = LexwareRefundStatus.Pending,
                    Amount = Math.Round(record.InvoiceTotal, 4),
                    CreatedOnUtc = now,
                    UpdatedOnUtc = now
                });
            }
            catch (Exception exception)
            {
                // Logged like the refund handler and not rethrown.
                await LogMessageAsync($"Error adding the void record for the order {order.Id} was cancelled, {exception.Message}");

                await _logger.ErrorAsync($"Error add Lexware Office void record when the order #{order.CustomOrderNumber} was cancelled", exception);
            }
        }
    }
}
