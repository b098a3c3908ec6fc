// Stand-in for nopCommerce's Nop.Web.Models.Common.AddressModel (the namespace the plug-in imports).
using Nop.Web.Framework.Models;

namespace Nop.Web.Models.Common;

/// <summary>
/// Represents an address model
/// </summary>
public partial record AddressModel : BaseNopEntityModel
{
    /// <summary>
    /// Gets or sets the first name
    /// </summary>
    public string FirstName { get; set; }

    /// <summary>
    /// Gets or sets the last name
    /// </summary>
    public string LastName { get; set; }

    /// <summary>
    /// Gets or sets the email
    /// </summary>
    public string Email { get; set; }
}
