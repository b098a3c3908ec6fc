// Stand-in for nopCommerce's Nop.Core.Domain.Stores.Store: a store.
using Nop.Core.Domain.Localization;

namespace Nop.Core.Domain.Stores;

/// <summary>
/// Represents a store
/// </summary>
public partial class Store : BaseEntity, ILocalizedEntity
{
    /// <summary>
    /// Gets or sets the store name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the store URL
    /// </summary>
    public string Url { get; set; }
}
