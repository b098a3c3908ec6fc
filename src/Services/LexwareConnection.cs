/*
 * Holds one store's Lexware credentials. HasApiKey is true only when the key contains
 * non-whitespace text.
 */
namespace MelveVo.Plugin.Misc.LexwareOffice.Services;

/// <summary>
/// Anbindung pro Store.
/// </summary>
public class LexwareConnection
{
    public int StoreId { get; set; }
    public string? ApiKey { get; set; }
    public string? OrganizationId { get; set; }

    public bool HasApiKey => !string.IsNullOrWhiteSpace(ApiKey);
}
