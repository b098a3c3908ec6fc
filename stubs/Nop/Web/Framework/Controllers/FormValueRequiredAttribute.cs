// Stand-in for nopCommerce's Nop.Web.Framework.Controllers.FormValueRequiredAttribute: picks the action by the submit button a form was posted with.
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Http.Extensions;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace Nop.Web.Framework.Controllers;

/// <summary>
/// Represents an attribute that selects the action when the posted form has one of the names
/// </summary>
public partial class FormValueRequiredAttribute : ActionMethodSelectorAttribute
{
    #region Fields

    private readonly string[] _submitButtonNames;

    #endregion

    #region Ctor

    /// <summary>
    /// Create instance of the attribute
    /// </summary>
    /// <param name="submitButtonNames">Names of the form keys (or their prefixes), one of which the form must have</param>
    public FormValueRequiredAttribute(params string[] submitButtonNames)
    {
        _submitButtonNames = submitButtonNames;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Check whether the action is valid for the request
    /// </summary>
    /// <param name="routeContext">Route context</param>
    /// <param name="action">Action descriptor</param>
    /// <returns>True when the posted form has any of the names or a key starting with one of them</returns>
    public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
    {
        var request = routeContext.HttpContext.Request;
        if (!request.IsPostRequest() || !request.HasFormContentType)
            return false;

        return _submitButtonNames.Any(buttonName => request.Form.HasKey(buttonName, true));
    }

    #endregion
}
