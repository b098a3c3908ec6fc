// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.ModelBinding.NoTrimAttribute: marks a model property whose posted value is kept untrimmed.
namespace Nop.Web.Framework.Mvc.ModelBinding;

/// <summary>
/// Represents an attribute that excludes a property from trimming of the posted value
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed partial class NoTrimAttribute : Attribute
{
}
