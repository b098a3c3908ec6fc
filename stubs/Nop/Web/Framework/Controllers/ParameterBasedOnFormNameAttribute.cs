// Stand-in for nopCommerce's Nop.Web.Framework.Controllers.ParameterBasedOnFormNameAttribute: tells an action which submit button was used.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace Nop.Web.Framework.Controllers;

/// <summary>
/// Represents an attribute that sets a boolean action argument when the posted form has the key
/// </summary>
public sealed partial class ParameterBasedOnFormNameAttribute : TypeFilterAttribute
{
    #region Ctor

    /// <summary>
    /// Create instance of the filter attribute
    /// </summary>
    /// <param name="formKeyName">The name of the form key whose presence sets the argument</param>
    /// <param name="actionParameterName">The name of the action parameter to set</param>
    public ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName) : base(typeof(ParameterBasedOnFormNameFilter))
    {
        Arguments = [formKeyName, actionParameterName];
    }

    #endregion

    #region Nested filter

    /// <summary>
    /// Represents a filter that sets the action argument
    /// </summary>
    private class ParameterBasedOnFormNameFilter : IActionFilter
    {
        #region Fields

        private readonly string _formKeyName;
        private readonly string _actionParameterName;

        #endregion

        #region Ctor

        public ParameterBasedOnFormNameFilter(string formKeyName, string actionParameterName)
        {
            _formKeyName = formKeyName;
            _actionParameterName = actionParameterName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called before the action executes, after model binding is complete
        /// </summary>
        /// <param name="context">A context for action filters</param>
        public void OnActionExecuting(ActionExecutingContext context)
        {
            var request = context.HttpContext.Request;
            context.ActionArguments[_actionParameterName] = request.HasFormContentType && request.Form.HasKey(_formKeyName, false);
        }

        /// <summary>
        /// Called after the action executes, before the action result
        /// </summary>
        /// <param name="context">A context for action filters</param>
        public void OnActionExecuted(ActionExecutedContext context)
        {
        }

        #endregion
    }

    #endregion
}
