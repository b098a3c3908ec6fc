/*
 * Checks the Lexware Office connection for a store scope and reports the result as an admin
 * notification. On success it shows the profile's company name, tax type and distance sales
 * principle; on failure it shows the service's error text.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using MelveVo.Plugin.Misc.LexwareOffice.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.LexwareOffice.Controllers
{
    public partial class LexwareOfficeSettingsController : BaseAdminController
    {
        /// <summary>
        /// Returns no action result; it only queues a notification for whichever response the
        /// caller produces.
        /// </summary>
        public async Task TestConnectionAsync(int storeScope)
        {
            // A non-null profile alone counts as success; the error text is read only when the
            // profile is null.
            var (profile, error) = await _lexwareOfficeService.TestConnectionAsync(storeScope);
            if (profile != null)
            {
                // A blank distance sales principle is shown as "(-)" so the third format argument
                // is never empty.
                _notificationService.SuccessNotification(
                    string.Format(
                        await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.Connection.Success"),
                        profile.CompanyName,
                        profile.TaxType,
                        string.IsNullOrWhiteSpace(profile.DistanceSalesPrinciple) ? "(-)" : profile.DistanceSalesPrinciple
                    ),
                    true
                );
            }
            else
            {
                _notificationService.ErrorNotification(
                    string.Format(
                        await _localizationService.GetResourceAsync("Plugins.Misc.LexwareOffice.Connection.Error"),
                        error
                    ),
                    true
                );
            }
        }
    }
}
