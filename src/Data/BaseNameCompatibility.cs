using MelveVo.Plugin.Misc.LexwareOffice.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.LexwareOffice.Data;

/// <summary>
/// Represents the name compatibility scheme
/// </summary>
public class BaseNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Gets the table name translation dictionary
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(LexwareOrderSync), "LexwareOrderSync" },
        { typeof(LexwareRefundSync), "LexwareRefundSync" },
        { typeof(LexwareLog), "LexwareLog" },
        { typeof(LexwareTaxMapping), "LexwareTaxMapping" }
    };

    /// <summary>
    /// Gets the column name translation dictionary
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => new();
}
