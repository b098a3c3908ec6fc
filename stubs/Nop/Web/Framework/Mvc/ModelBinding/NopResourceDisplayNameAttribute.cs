// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.ModelBinding.NopResourceDisplayNameAttribute: a display name read from the locale resources.
using System.ComponentModel;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework.Mvc.ModelBinding;

/// <summary>
/// Represents model attribute that specifies the display name by passed key of the locale resource
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Parameter)]
public sealed partial class NopResourceDisplayNameAttribute : DisplayNameAttribute
{
    #region Ctor

    /// <summary>
    /// Create instance of the attribute
    /// </summary>
    /// <param name="resourceKey">Key of the locale resource</param>
    public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
    {
        ResourceKey = resourceKey;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets key of the locale resource
    /// </summary>
    public string ResourceKey { get; }

    /// <summary>
    /// Gets the display name: the locale resource of the working language, else the key
    /// </summary>
    public override string DisplayName
    {
        get
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

            return localizationService?.GetResourceAsync(ResourceKey).GetAwaiter().GetResult() ?? ResourceKey;
        }
    }

    #endregion
}
