// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.Filters.CheckPermissionAttribute: refuses an action unless the current customer has the permission.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Services.Security;

namespace Nop.Web.Framework.Mvc.Filters;

/// <summary>
/// Represents a filter attribute that confirms access to a permission
/// </summary>
public sealed partial class CheckPermissionAttribute : TypeFilterAttribute
{
    #region Ctor

    /// <summary>
    /// Create instance of the filter attribute
    /// </summary>
    /// <param name="permissionSystemName">System name of the permission to check</param>
    public CheckPermissionAttribute(string permissionSystemName) : base(typeof(CheckPermissionFilter))
    {
        Arguments = [permissionSystemName];
    }

    #endregion

    #region Nested filter

    /// <summary>
    /// Represents a filter that confirms access to a permission
    /// </summary>
    private class CheckPermissionFilter : IAsyncAuthorizationFilter
    {
        #region Fields

        private readonly string _permissionSystemName;
        private readonly IPermissionService _permissionService;

        #endregion

        #region Ctor

        public CheckPermissionFilter(string permissionSystemName, IPermissionService permissionService)
        {
            _permissionSystemName = permissionSystemName;
            _permissionService = permissionService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called early in the filter pipeline to confirm request is authorized
        /// </summary>
        /// <param name="context">Authorization filter context</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (await _permissionService.AuthorizeAsync(_permissionSystemName))
                return;

            context.Result = new ContentResult
            {
                StatusCode = StatusCodes.Status403Forbidden,
                ContentType = "text/plain",
                Content = $"Access denied: the permission \"{_permissionSystemName}\" is required."
            };
        }

        #endregion
    }

    #endregion
}
