// Stand-in for nopCommerce's Nop.Services.Security.StandardPermission: the shop's own permission names.
using System.Reflection;

namespace Nop.Services.Security;

/// <summary>
/// Standard permission names
/// </summary>
public static partial class StandardPermission
{
    #region Methods

    /// <summary>
    /// Gets the system names of all standard permissions
    /// </summary>
    /// <returns>System names</returns>
    public static IList<string> GetAllSystemNames()
    {
        return typeof(StandardPermission).GetNestedTypes(BindingFlags.Public | BindingFlags.Static)
            .SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.Static))
            .Where(field => field.IsLiteral && field.FieldType == typeof(string))
            .Select(field => (string)field.GetRawConstantValue())
            .ToList();
    }

    #endregion

    #region Nested classes

    /// <summary>
    /// Configuration permissions
    /// </summary>
    public static partial class Configuration
    {
        /// <summary>
        /// Manage settings
        /// </summary>
        public const string MANAGE_SETTINGS = "Configuration.ManageSettings";
    }

    #endregion
}
