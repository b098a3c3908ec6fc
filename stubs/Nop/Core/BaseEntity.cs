// Stand-in for nopCommerce's Nop.Core.BaseEntity: the base class of every entity stored through IRepository<T>.
namespace Nop.Core;

/// <summary>
/// Represents the base class for entities
/// </summary>
public abstract partial class BaseEntity
{
    /// <summary>
    /// Gets or sets the entity identifier
    /// </summary>
    public int Id { get; set; }
}
