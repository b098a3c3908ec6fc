/*
 * Marks a document lookup as incomplete by storing an error message that gives the cut-off time
 * after which an existing Lexware document was found while some receiver vouchers stayed
 * uninspected.
 */
using MelveVo.Plugin.Misc.LexwareOffice.Api;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using FluentMigrator.Runner;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Tax;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

public partial class LexwareOfficeService : ILexwareOfficeService
{
    protected partial class DocumentLookup
    {
        /// <summary>
        /// Changes this instance instead of building a new one and returns it, so a caller can set
        /// the error and return the lookup in one expression; a second call replaces the earlier
        /// message.
        /// </summary>
        public DocumentLookup Incomplete(DateTime uncertainSinceUtc)
        {
            // The O format specifier writes the round-trip ISO 8601 form, keeping seven
            // fractional-second digits and a trailing Z when the value's kind is UTC.
            Error = $"Existing Lexware document found after {uncertainSinceUtc:O}, but some receiver vouchers could not be inspected.";
            return this;
        }
    }
}
