// Stand-in for nopCommerce's Nop.Data.DataConfig: where the stand-in's SQLite database lives.
namespace Nop.Data;

/// <summary>
/// Represents the data settings
/// </summary>
public partial class NopDataSettings
{
    /// <summary>
    /// Gets or sets the SQLite connection string (e.g. "Data Source=App_Data/nop.db")
    /// </summary>
    public string ConnectionString { get; set; }
}
